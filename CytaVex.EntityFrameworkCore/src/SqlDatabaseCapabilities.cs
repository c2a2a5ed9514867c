/*
 * Detects the SQL Server engine edition behind the context and derives feature checks from it. The
 * edition is looked up once per connection string and kept in a static cache shared by all
 * instances; other providers are recorded as 0.
 */
using System.Collections.Concurrent;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.EntityFrameworkCore;

public sealed class SqlDatabaseCapabilities : CytaVex.Infrastructure.IDatabaseCapabilities
{
    private PlatformDbContext _context;

    public SqlDatabaseCapabilities(PlatformDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Any edition other than 5, 6, 8 or 11, including 0, reports disk backup as supported.
    /// </summary>
    public static bool SupportsBackupToDisk(int engineEdition) => engineEdition is not (5 or 6 or 8 or 11);

    public async Task<int> GetEngineEditionAsync()
    {
        string key = _context.Database.GetDbConnection().ConnectionString;
        if (Cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        if (!_context.Database.IsSqlServer())
        {
            return Cache[key] = 0;
        }

        // The query runs on the context's connection, opened here first.
        await _context.Database.OpenConnectionAsync();
        DbConnection connection = _context.Database.GetDbConnection();
        DbCommand command = connection.CreateCommand();
        try
        {
            command.CommandText = "SELECT CAST(SERVERPROPERTY('EngineEdition') AS int)";
            string cacheKey = key;
            object value = await command.ExecuteScalarAsync();
            // Two concurrent first calls may both query; the later write replaces the earlier.
            return Cache[cacheKey] = Convert.ToInt32(value);
        }
        finally
        {
            if (command is not null)
            {
                await command.DisposeAsync();
            }
        }
    }

    public async Task<bool> SupportsBackupToDiskAsync() => SupportsBackupToDisk(await GetEngineEditionAsync());

    public async Task<bool> IsAzureSqlDatabaseAsync() => await GetEngineEditionAsync() == 5;

    private static readonly ConcurrentDictionary<string, int> Cache = new();
}
