using CytaVex.Domain;
using CytaVex.EntityFrameworkCore.Repositories;
using Scrutor;
using CytaVex.EntityFrameworkCore.Services;
using CytaVex.Infrastructure;
using CytaVex.Realtime;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore;

public class CytaVexEntityFrameworkModule : IAppModule
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        => ConfigureServices(services, configuration, PlatformDbContextConfigurer.UsesSqlServer(configuration)
            ? null
            : options => PlatformDbContextConfigurer.Configure(options, configuration.GetConnectionString("Default"), configuration));

    /// <summary>
    /// When configureDb is supplied it replaces the whole SQL Server, interceptor and latency
    /// setup. Only the warning configuration after it still applies.
    /// </summary>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration, Action<DbContextOptionsBuilder>? configureDb)
    {
        var connStr = configuration.GetConnectionString("Default");
        if (!string.IsNullOrWhiteSpace(connStr))
        {
            // If the policy throws ArgumentException, the raw string is kept and
            // SqlConnectionPolicy is not applied; an empty or whitespace string skips the policy
            // altogether.
            try { connStr = SqlConnectionPolicy.Apply(connStr); }
            catch (ArgumentException) { /* the connection string is used unchanged */ }
        }

        services.AddDbContext<PlatformDbContext>(options =>
        {
            // The host may supply its own configurer; otherwise default to SQL Server here.
            if (configureDb != null)
                configureDb(options);
            else
            {
                // Migrations live in this assembly, not in the context's, so the name must stay in
                // step with PlatformDbContextConfigurer. Split queries turn each included
                // collection into a separate round trip.
                options.UseSqlServer(connStr, sql => sql.MigrationsAssembly("CytaVex.EntityFrameworkCore")
                    .UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery));
                options.AddInterceptors(new QueryCountingInterceptor());

                // Optional per-command latency injection, only added when requested.
                var injectedLatency = LatencyInjectionInterceptor.Requested();
                if (injectedLatency is not null)
                    options.AddInterceptors(new LatencyInjectionInterceptor(injectedLatency.Value));
            }
            // This runs for both paths, so a model that differs from the snapshot does not raise
            // the pending-changes warning at migration time.
            options.ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));
        }, contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        // Every module's model is declared by its own IDbModelContributor, registered as a singleton.
        foreach (var contributor in DbModelContributors.CreateAll())
            services.AddSingleton(contributor);

        // Generic repository and unit of work for every entity.
        services.AddScoped(typeof(IRepository<,>), typeof(EfRepository<,>));
        // Both arities are registered as open generics. The scan further down excludes these
        // interfaces so it does not register them a second time.
        services.AddScoped(typeof(IRepository<>), typeof(EfRepository<>));
        services.AddScoped<IUnitOfWork, EfUnitOfWork>();

        // Platform primitives.
        services.AddScoped<IPermissionService, EfPermissionService>();
        services.AddScoped<IAuditService, EfAuditService>();
        // Entity change log — served by the platform context itself.
        services.AddScoped<IEntityChangeLog>(sp => sp.GetRequiredService<PlatformDbContext>());
        services.AddScoped<IDatabaseBackupService, EfDatabaseBackupService>();
        services.AddScoped<IServerStatusService, EfServerStatusService>();
        // This is the only service here registered as a singleton. It must not take scoped
        // dependencies such as PlatformDbContext.
        services.AddSingleton<IDatabaseSetupService, SqlDatabaseSetupService>();
        services.AddScoped<IDatabaseCapabilities, SqlDatabaseCapabilities>();
        services.AddScoped<INumberSequenceService, EfNumberSequenceService>();

        // Register every concrete *Repository class as itself and its interfaces, except the generic IRepository ones.
        services.Scan(scan => scan
            .FromAssemblies(typeof(CytaVexEntityFrameworkModule).Assembly, typeof(PlatformDbContext).Assembly)
            .AddClasses(c => c.Where(t => !t.IsAbstract && t.Name.EndsWith("Repository")))
            .AsSelf()
            .AsImplementedInterfaces(i => !i.IsGenericType || (i.GetGenericTypeDefinition() != typeof(IRepository<,>) && i.GetGenericTypeDefinition() != typeof(IRepository<>)))
            .WithScopedLifetime());

        // Mapster mappings from this assembly.
        MapsterRegistration.AddMapsterMapping(services, typeof(CytaVexEntityFrameworkModule).Assembly);
    }
}
