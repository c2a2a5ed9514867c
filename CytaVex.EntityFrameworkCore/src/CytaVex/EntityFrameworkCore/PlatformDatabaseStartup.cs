using System.Reflection;
using CytaVex.Authorization;
using CytaVex.Company.Services;
using CytaVex.EntityFrameworkCore.Seed;
using CytaVex.EntityFrameworkCore.Seed.Company;
using CytaVex.EntityFrameworkCore.Seed.Host;
using CytaVex.EntityFrameworkCore.Seed.Tenants;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// The database step of the product start. On SQL Server: the schema guard, the cross-workstation
/// lock, legacy adoption, the pre-migration backup and the migrations. On another provider (the
/// PostgreSQL stand-in) the schema is created from the model, since the migrations are T-SQL.
/// Then the seed. Every step leaves an up-to-date database as it is, so a second start changes
/// nothing.
/// </summary>
public static class PlatformDatabaseStartup
{
    public static async Task InitializeAsync(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
        var database = context.Database;

        if (database.IsSqlServer())
        {
            await SchemaUpgradeGuard.EnsureClientCanUseDatabaseAsync(database);
            await using (await SchemaUpgradeGuard.AcquireMigrationLockAsync(database))
            {
                await LegacyDatabaseAdopter.AdoptIfNeededAsync(database);
                await PreMigrationBackup.BackupIfMigrationsPendingAsync(database, TargetVersion());
                await database.MigrateAsync();
            }
        }
        else
        {
            await database.EnsureCreatedAsync();
        }

        Seed(context, scope.ServiceProvider.GetService<ICompanyContextService>());
    }

    /// <summary>
    /// Tenant, roles with their permissions and first users, the first company, then the lookups
    /// and per-company defaults of SeedHelper.
    /// </summary>
    public static void Seed(PlatformDbContext context, ICompanyContextService companyContextService = null)
    {
        new DefaultTenantBuilder(context).Create();
        new InitialHostDbBuilder(context).Create();
        // The company comes before SeedHelper, whose per-company builders seed every company.
        new DefaultCompanyCreator(context, companyContextService).Create();
        // SeedHelper writes the defaults of every company, which the context refuses while one
        // company is selected; the selected company is restored afterwards.
        var selected = AppSession.CompanyId;
        AppSession.CompanyId = null;
        try
        {
            SeedHelper.SeedHostDb(context);
            context.SaveChanges();
        }
        finally
        {
            AppSession.CompanyId = selected;
        }
    }

    private static string TargetVersion()
        => typeof(CytaVex.Authorization.Users.User).Assembly
               .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
           ?? "1.0";
}
