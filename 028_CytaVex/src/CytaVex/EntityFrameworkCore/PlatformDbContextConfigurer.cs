using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Configures a DbContextOptionsBuilder for the platform context on SQL Server, pinned to ITS
/// migration assembly (the migrations are co-located with the context).
/// </summary>
public static class PlatformDbContextConfigurer
{
    /// <summary>Configure from a connection STRING.</summary>
    public static void Configure(DbContextOptionsBuilder<PlatformDbContext> builder, string connectionString)
        => builder.UseSqlServer(connectionString, sql => sql.MigrationsAssembly("CytaVex.EntityFrameworkCore"));

    /// <summary>Configure from an already-constructed CONNECTION.</summary>
    public static void Configure(DbContextOptionsBuilder<PlatformDbContext> builder, DbConnection connection)
        => builder.UseSqlServer(connection, sql => sql.MigrationsAssembly("CytaVex.EntityFrameworkCore"));
}
