/*
 * Runs SQL Server maintenance for the database behind the injected PlatformDbContext: full backups
 * to disk, restore from a backup file, size and row-count statistics, backup history from msdb,
 * and server-side copies of the database ("snapshots"). Statistics, backup and history run on the
 * context's own connection, which EF keeps open once OpenConnectionAsync is called. Restore and
 * the snapshot operations each open a separate connection to master on the same server, since
 * those statements act on the database as a whole. Snapshot names are the database name plus
 * CopyInfix plus a timestamp; the create, list and delete methods all depend on that pattern.
 */
using System.Data.Common;
using CytaVex.Infrastructure;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace CytaVex.EntityFrameworkCore;

public class EfDatabaseBackupService : IDatabaseBackupService
{
    private readonly PlatformDbContext _context;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// The listing query in GetSnapshotCopiesAsync spells this infix out itself, with its
    /// underscores escaped, so changing it means changing that pattern too.
    /// </summary>
    private const string CopyInfix = "_copie_";

    public EfDatabaseBackupService(PlatformDbContext context, IConfiguration configuration)
    {
        _context = context;
        _configuration = configuration;
    }

    /// <summary>
    /// Returns the full path of the written .bak file, named after the database with a local-time
    /// stamp to the second, e.g. directory "D:\Backups\" and database "Crm" give
    /// "D:\Backups\Crm_yyyyMMdd_HHmmss.bak".
    /// </summary>
    public async Task<string> BackupAsync()
    {
        var connection = _context.Database.GetDbConnection();
        var dbName = connection.Database;

        var directory = _configuration["Backup:Directory"];
        if (string.IsNullOrWhiteSpace(directory))
        {
            // ExecuteScalarAsync needs an open connection; the configured directory, when set,
            // always wins over the server default.
            await _context.Database.OpenConnectionAsync();
            var command = connection.CreateCommand();
            await using (command)
            {
                command.CommandText = "SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000))";
                // A NULL server property comes back as DBNull, whose ToString is empty, so it
                // falls through to the exception below.
                directory = (await command.ExecuteScalarAsync())?.ToString();
            }
        }

        if (string.IsNullOrWhiteSpace(directory))
        {
            throw new InvalidOperationException(
                "No backup directory: set Backup:Directory in configuration.");
        }

        // A path on the database server's disk keeps that server's separator.
        var separator = directory.Contains('\\') && !directory.Contains('/') ? '\\' : '/';
        // Trailing separators of either kind are trimmed so the joined path has exactly one.
        var backupPath = $"{directory.TrimEnd('/', '\\')}{separator}{dbName}_{DateTime.Now:yyyyMMdd_HHmmss}.bak";

        // This 600-second timeout stays on the context for the rest of its lifetime, not just for
        // the backup.
        _context.Database.SetCommandTimeout(600);
        // The database name can't be a parameter, so it is bracket-quoted with ']' doubled; the
        // path goes in as parameter {0}. WITH INIT overwrites a file of the same name.
        await _context.Database.ExecuteSqlRawAsync(
            "BACKUP DATABASE [" + dbName.Replace("]", "]]") + "] TO DISK = {0} WITH INIT", backupPath);

        return backupPath;
    }

    public async Task RestoreAsync(string backupPath)
    {
        if (string.IsNullOrWhiteSpace(backupPath))
        {
            throw new ArgumentException("Backup path is required.", nameof(backupPath));
        }

        // Single-user mode requires a connection that won't be a victim of it, hence a dedicated one
        // to master over the same server.
        var connection = _context.Database.GetDbConnection();
        var dbName = connection.Database;
        // Same server and credentials as the context, only the catalog switched to master.
        var builder = new SqlConnectionStringBuilder(_context.Database.GetConnectionString()) { InitialCatalog = "master" };

        await using var master = new SqlConnection(builder.ConnectionString);
        await master.OpenAsync();

        var command = master.CreateCommand();
        await using (command)
        {
            command.CommandTimeout = 600;
            // The three statements run as one batch; if it fails, the handler below sets the
            // database back to multi-user before the error is rethrown.
            command.CommandText =
                $"ALTER DATABASE [{dbName.Replace("]", "]]")}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;\r\n" +
                $"RESTORE DATABASE [{dbName.Replace("]", "]]")}] FROM DISK = @path WITH REPLACE;\r\n" +
                $"ALTER DATABASE [{dbName.Replace("]", "]]")}] SET MULTI_USER;";
            // The file path is bound as a parameter rather than spliced into the batch text.
            command.Parameters.Add(new SqlParameter("@path", backupPath));
            try
            {
                // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects every other
                // session on the database, including the context's own, before the restore
                // replaces it.
                await command.ExecuteNonQueryAsync();
            }
            catch
            {
                // The reset runs on the still-open master connection; if it throws too, that
                // exception replaces the original one.
                var reset = master.CreateCommand();
                await using (reset)
                {
                    reset.CommandTimeout = 600;
                    reset.CommandText = $"ALTER DATABASE [{dbName.Replace("]", "]]")}] SET MULTI_USER;";
                    await reset.ExecuteNonQueryAsync();
                }
                throw;
            }
        }

        // Reached only after a successful restore. Pooled connections to the restored database
        // were cut by single-user mode, so the pools are emptied instead of handing them out
        // again.
        SqlConnection.ClearAllPools();
        SeedMarker.InvalidateAll();
    }

    public async Task<DatabaseStats> GetStatsAsync()
    {
        var connection = _context.Database.GetDbConnection();
        await _context.Database.OpenConnectionAsync();
        var stats = new DatabaseStats { DatabaseName = connection.Database };

        // Size from the engine's own accounting.
        var sizeCommand = connection.CreateCommand();
        await using (sizeCommand)
        {
            // sys.database_files reports size in 8 KB pages; type 0 is data, type 1 is log. For
            // example 12,800 data pages × 8 / 1024.0 = 100 MB.
            sizeCommand.CommandText = """
                SELECT
                    SUM(CASE WHEN type = 0 THEN size ELSE 0 END) * 8 / 1024.0,
                    SUM(CASE WHEN type = 1 THEN size ELSE 0 END) * 8 / 1024.0
                FROM sys.database_files
                """;
            var reader = await sizeCommand.ExecuteReaderAsync();
            await using (reader)
            {
                if (await reader.ReadAsync())
                {
                    // A SUM over no rows of a type is NULL, which is reported as 0.
                    stats.DataSizeMb = reader.IsDBNull(0) ? 0 : Convert.ToDouble(reader.GetValue(0));
                    stats.LogSizeMb = reader.IsDBNull(1) ? 0 : Convert.ToDouble(reader.GetValue(1));
                }
            }
        }

        // Row counts straight from the catalog metadata — no COUNT(*) scan per table.
        sizeCommand = connection.CreateCommand();
        await using (sizeCommand)
        {
            // index_id 0 (heap) or 1 (clustered index) counts each table's rows once rather than
            // once per index, summed across partitions. The figures are catalog counts, not exact
            // scans.
            sizeCommand.CommandText = """
                SELECT s.name + '.' + t.name, SUM(p.rows)
                FROM sys.tables t
                JOIN sys.schemas s ON s.schema_id = t.schema_id
                JOIN sys.partitions p ON p.object_id = t.object_id AND p.index_id IN (0, 1)
                GROUP BY s.name, t.name
                ORDER BY SUM(p.rows) DESC
                """;
            var reader = await sizeCommand.ExecuteReaderAsync();
            await using (reader)
            {
                while (await reader.ReadAsync())
                {
                    var rows = reader.IsDBNull(1) ? 0L : Convert.ToInt64(reader.GetValue(1));
                    stats.TotalRows += rows;
                    // Every table adds to TotalRows, but only the first 12 are kept, which are the
                    // largest because of the descending sort.
                    if (stats.TopTables.Count < 12)
                    {
                        stats.TopTables.Add(new DatabaseTableStats { Table = reader.GetString(0), Rows = rows });
                    }
                }
            }
        }

        return stats;
    }

    /// <summary>
    /// True when <paramref name="copyName"/> is a snapshot <see cref="CreateSnapshotCopyAsync"/> made of
    /// <paramref name="databaseName"/> — the pattern check that keeps the DROP confined to such copies.
    /// </summary>
    public static bool IsSnapshotOf(string databaseName, string copyName) =>
        copyName.StartsWith(databaseName + CopyInfix, StringComparison.OrdinalIgnoreCase)
        && copyName.Length > databaseName.Length + CopyInfix.Length;

    /// <summary>
    /// Makes a copy named e.g. "Crm_copie_yyyyMMdd_HHmm" (local time, to the minute) and returns
    /// that name once the copy is online.
    /// </summary>
    public async Task<string> CreateSnapshotCopyAsync()
    {
        var connection = _context.Database.GetDbConnection();
        var dbName = connection.Database;
        var copyName = $"{dbName}{CopyInfix}{DateTime.Now:yyyyMMdd_HHmm}";

        await using var master = OpenMaster(_context.Database.GetConnectionString());
        await master.OpenAsync();

        // AS COPY creates a transactionally consistent copy of the live database — no source downtime, no
        // export file.
        var command = master.CreateCommand();
        await using (command)
        {
            command.CommandTimeout = 120;
            command.CommandText = "CREATE DATABASE [" + copyName.Replace("]", "]]")
                + "] AS COPY OF [" + dbName.Replace("]", "]]") + "]";
            await command.ExecuteNonQueryAsync();
        }

        // The copy runs in the background; wait it out.
        var deadline = DateTime.UtcNow.AddMinutes(20);
        while (DateTime.UtcNow < deadline)
        {
            await Task.Delay(TimeSpan.FromSeconds(5));
            command = master.CreateCommand();
            await using (command)
            {
                command.CommandText = "SELECT state_desc FROM sys.databases WHERE name = @name";
                command.Parameters.Add(new SqlParameter("@name", copyName));
                var state = (await command.ExecuteScalarAsync())?.ToString();
                if (state == "ONLINE")
                {
                    return copyName;
                }
                if (state is null or "SUSPECT")
                {
                    throw new InvalidOperationException("La copie de la base a échoué (état : " + (state ?? "absente") + ").");
                }
            }
        }

        // Giving up here does not cancel the copy on the server.
        throw new TimeoutException(
            "La copie de la base n'est pas terminée après 20 minutes — elle continue côté serveur ; actualisez la liste plus tard.");
    }

    /// <summary>
    /// Lists copies of the current database, newest first, because the timestamp suffix sorts the
    /// same way as text.
    /// </summary>
    public async Task<List<string>> GetSnapshotCopiesAsync()
    {
        var connection = _context.Database.GetDbConnection();
        var result = new List<string>();

        await using var master = OpenMaster(_context.Database.GetConnectionString());
        await master.OpenAsync();

        var command = master.CreateCommand();
        await using (command)
        {
            command.CommandText = "SELECT name FROM sys.databases WHERE name LIKE @pattern ESCAPE '\\' ORDER BY name DESC";
            // '_' is a single-character wildcard in LIKE, so it is escaped: database "My_Db" gives
            // the pattern "My\_Db\_copie\_%".
            command.Parameters.Add(new SqlParameter("@pattern", connection.Database.Replace("_", "\\_") + "\\_copie_%"));

            var reader = await command.ExecuteReaderAsync();
            await using (reader)
            {
                while (await reader.ReadAsync())
                {
                    result.Add(reader.GetString(0));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The name is checked before any connection opens. For database "Crm", "crm_copie_x" passes
    /// (case-insensitive), while "Crm" and "Crm_copie_" are rejected because a suffix is required.
    /// </summary>
    public async Task DeleteSnapshotCopyAsync(string copyName)
    {
        var connection = _context.Database.GetDbConnection();

        // Only a copy of THIS database — never master, never a sibling, never the database itself.
        if (!IsSnapshotOf(connection.Database, copyName))
        {
            throw new ArgumentException("Seules les copies créées par CytaVex peuvent être supprimées ici.", nameof(copyName));
        }

        await using var master = OpenMaster(_context.Database.GetConnectionString());
        await master.OpenAsync();

        var command = master.CreateCommand();
        await using (command)
        {
            command.CommandTimeout = 120;
            // Bracket-quoted with ']' doubled — escaping, not binding (identifiers can't be parameters).
            command.CommandText = "DROP DATABASE [" + copyName.Replace("]", "]]") + "]";
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Only builds the connection; callers open it and dispose it.
    /// </summary>
    private static SqlConnection OpenMaster(string connectionString)
    {
        var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = "master" };
        return new SqlConnection(builder.ConnectionString);
    }

    /// <summary>
    /// Returns at most 20 full backups (type 'D') of the current database, newest first. Each media
    /// family of a backup is its own row, so a backup striped over several files appears once per
    /// file.
    /// </summary>
    public async Task<List<DatabaseBackupInfo>> GetBackupHistoryAsync()
    {
        var result = new List<DatabaseBackupInfo>();
        var connection = _context.Database.GetDbConnection();
        await _context.Database.OpenConnectionAsync();

        var command = connection.CreateCommand();
        await using (command)
        {
            // backup_size is in bytes; dividing by 1,048,576 gives MB.
            command.CommandText = """
                SELECT TOP 20 bs.backup_finish_date, bmf.physical_device_name, bs.backup_size / 1048576.0
                FROM msdb.dbo.backupset bs
                JOIN msdb.dbo.backupmediafamily bmf ON bmf.media_set_id = bs.media_set_id
                WHERE bs.database_name = DB_NAME() AND bs.type = 'D'
                ORDER BY bs.backup_finish_date DESC
                """;
            var reader = await command.ExecuteReaderAsync();
            await using (reader)
            {
                while (await reader.ReadAsync())
                {
                    result.Add(new DatabaseBackupInfo
                    {
                        FinishedAt = reader.GetDateTime(0),
                        Path = reader.GetString(1),
                        SizeMb = reader.IsDBNull(2) ? 0 : Convert.ToDouble(reader.GetValue(2))
                    });
                }
            }
        }

        return result;
    }
}
