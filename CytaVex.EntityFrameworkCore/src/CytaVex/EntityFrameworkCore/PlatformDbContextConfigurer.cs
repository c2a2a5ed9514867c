using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Configures a DbContextOptionsBuilder for the platform context on SQL Server, pinned to ITS
/// migration assembly (the migrations are co-located with the context).
/// The setting Database:Provider = PostgreSQL puts the context on PostgreSQL instead, which
/// stands in for SQL Server where none runs; SQL Server stays the default.
/// </summary>
public static class PlatformDbContextConfigurer
{
    public const string ProviderSetting = "Database:Provider";
    public const string PostgreSql = "PostgreSQL";

    /// <summary>True unless the configuration names PostgreSQL as the provider.</summary>
    public static bool UsesSqlServer(IConfiguration configuration)
        => !string.Equals(configuration?[ProviderSetting], PostgreSql, StringComparison.OrdinalIgnoreCase);

    /// <summary>Configure from a connection STRING.</summary>
    public static void Configure(DbContextOptionsBuilder<PlatformDbContext> builder, string connectionString)
        => builder.UseSqlServer(connectionString, sql => sql.MigrationsAssembly("CytaVex.EntityFrameworkCore"));

    /// <summary>Configure from an already-constructed CONNECTION.</summary>
    public static void Configure(DbContextOptionsBuilder<PlatformDbContext> builder, DbConnection connection)
        => builder.UseSqlServer(connection, sql => sql.MigrationsAssembly("CytaVex.EntityFrameworkCore"));

    /// <summary>Configure from a connection string on the provider the configuration names.</summary>
    public static void Configure(DbContextOptionsBuilder builder, string connectionString, IConfiguration configuration)
    {
        if (UsesSqlServer(configuration))
        {
            builder.UseSqlServer(connectionString, sql => sql.MigrationsAssembly("CytaVex.EntityFrameworkCore"));
            return;
        }

        // The entities write local DateTime values as SQL Server's datetime2 takes them; the legacy
        // timestamp mapping lets PostgreSQL store them the same way.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        builder.UseNpgsql(connectionString, npgsql => npgsql.MigrationsAssembly("CytaVex.EntityFrameworkCore"));
    }
}
