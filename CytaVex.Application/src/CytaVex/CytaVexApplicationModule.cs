using System.Linq;
using System.Reflection;
using CytaVex.Carriers;
using CytaVex.Crm;
using CytaVex.Infrastructure;
using CytaVex.Print.Documents;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex;

/// <summary>
/// Registration des Application-Layer-Services (Präsentations- & Workflow-
/// Logik). Analog zum CytaVex.Domain-AppModule: Scrutor scannt die Assembly
/// und registriert <c>*Service</c>-Klassen automatisch (Convention-
/// driven, kein manuelles <c>AddScoped</c> pro Service).
///
/// Die DTO↔Entity-Übersetzung übernimmt Mapster — der <see cref="MapsterMapperConfigurator"/>
/// trägt die explizit deklarierten Regeln per Scan ein, der IMapper wird als
/// Singleton bereitgestellt und jeder <see cref="AppServiceBase"/>-Service
/// per Wiring-Hook mit genau diesem Mapper versorgt.
/// </summary>
public class CytaVexApplicationModule : IAppModule
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddMapsterMapping(typeof(CytaVexApplicationModule).Assembly);

        // Non-abstract classes whose name ends in one of these suffixes are registered as
        // themselves and their interfaces, scoped; a class with any other suffix is not registered
        // here.
        services.Scan(scan => scan
            .FromAssemblyOf<CytaVexApplicationModule>()
            .AddClasses(c => c.Where(t =>
                !t.IsAbstract && (t.Name.EndsWith("Service") || t.Name.EndsWith("CarrierProvider") || t.Name.EndsWith("AllocationProvider") || t.Name.EndsWith("ExportProvider") || t.Name.EndsWith("PrintProvider") || t.Name.EndsWith("LineageProvider"))))
            .AsSelfWithInterfaces()
            .WithScopedLifetime());

        // Dokumenten-Katalog + Betreff-Kontexte: Singletons, kein Zustand.
        services.AddSingleton<IDocumentCatalog, CytaVexDocumentCatalog>();
        services.AddSingleton<IDocumentSubjects, CytaVexDocumentSubjects>();
        // Vorlagen: aus der Platform-Application-Assembly und dieser Assembly.
        services.AddSingleton<IDocumentTemplates>(_ => new EmbeddedDocumentTemplates(
            typeof(PlatformApplicationModule).Assembly,
            typeof(CytaVexApplicationModule).Assembly));
        // Datev-Rechnung: der Versand-SMTP-Transport als verdrahtete
        // IEmailTransport-Implementierung — hier einmal verdrahtet.
        services.AddScoped<IEmailTransport, SmtpEmailTransport>();
        // Frachtbrief-Registry ist Mutable-State (Provider-Liste); pro Request frisch.
        services.AddScoped<ICarrierRegistry, CarrierRegistry>();
        // Allokation: die CRM-Oberfläche; mutable State (Provider-Liste),
        // pro Request frisch.
        services.AddScoped<CytaVex.Allocations.IAllocationRegistry, CytaVex.Allocations.AllocationRegistry>();
        // Lohnexport: die Lohn-Export-Formate; mutable State (Provider-Liste).
        services.AddScoped<CytaVex.Exports.IExportCatalogue, CytaVex.Exports.ExportCatalogue>();
        // Die Druck-Kette (IDocumentPrintRegistry); mutable State
        // (Provider-Liste), pro Request frisch.
        services.AddScoped<IDocumentPrintRegistry, DocumentPrintRegistry>();

        // Must stay last: only descriptors already in the collection are rewritten, so an
        // AppServiceBase service registered after this call never receives the mapper.
        WireObjectMapperInjection(services);
    }

    /// <summary>
    /// Jede Application-Service-Klasse erhält den Mapster-IMapper beim
    /// Erzeugen: jeder Scoped-Descriptor, dessen Implementierung von
    /// <see cref="AppServiceBase"/> erbt, wird durch eine Factory ersetzt,
    /// die die Instanz baut und ihre ObjectMapper-Property setzt.
    /// </summary>
    private static void WireObjectMapperInjection(IServiceCollection services)
    {
        var appServiceBase = typeof(AppServiceBase);
        // Snapshot with ToList: the loop removes and adds descriptors, and changing the collection
        // while enumerating it directly would throw.
        foreach (var sd in services.Where(sd =>
            sd.ImplementationType != null
            && appServiceBase.IsAssignableFrom(sd.ImplementationType)
            && sd.Lifetime == ServiceLifetime.Scoped).ToList())
        {
            services.Remove(sd);
            // Only descriptors with an ImplementationType match; registrations made with a factory
            // or an instance are left as they are.
            var implType = sd.ImplementationType!;
            services.Add(new ServiceDescriptor(sd.ServiceType, sp =>
            {
                // Constructor arguments come from the current scope's provider, as with the
                // replaced type registration.
                var instance = ActivatorUtilities.CreateInstance(sp, implType);
                ((AppServiceBase)instance!).ObjectMapper = sp.GetRequiredService<MapsterMapper.IMapper>();
                return instance!;
            }, sd.Lifetime));
        }
    }
}
