using CytaVex.Caching;
using CytaVex.Collaboration;
using CytaVex.Modularity;
using CytaVex.Print.Documents;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Infrastructure;

/// <summary>
/// Registers the platform application services: company, users, roles, files, collaboration,
/// notifications, validations and the document engine. As in the core module, every
/// <c>*Service</c> class of this assembly is registered by scan, with its interfaces.
/// </summary>
public class PlatformApplicationModule : IAppModule
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddMapsterMapping(typeof(PlatformApplicationModule).Assembly);

        services.Scan(scan => scan
            .FromAssemblyOf<PlatformApplicationModule>()
            .AddClasses(c => c.Where(t => !t.IsAbstract && t.Name.EndsWith("Service")))
            .AsSelfWithInterfaces()
            .WithScopedLifetime());

        // Reference data lives a minute for the whole application, so one cache for all scopes.
        services.AddSingleton<IReferenceCache, ReferenceCache>();
        // Built from the lineage providers the modules register.
        services.AddScoped<IEntityLineage, EntityLineageRegistry>();
        services.AddSingleton<IDocumentPdf, ChromiumDocumentPdf>();
    }
}
