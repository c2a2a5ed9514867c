/*
 * Registers the domain's services in the dependency container. It adds the shared session, the
 * per-scope current user and company, the identity registrations and the Mapster mappings found in
 * this assembly. It then scans the assembly and registers, as scoped, every non-abstract class
 * whose name ends in Service, Manager or Helper, under the class itself and its interfaces.
 */
using CytaVex.Authorization;
using CytaVex.Company.Services;
using CytaVex.Identity;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace CytaVex;

public class CytaVexCoreModule : IAppModule
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {

        // A single instance, AppSession.State, is handed out for the whole application.
        services.AddSingleton<IAppSession>(AppSession.State);

        services.AddScoped<ICurrentUser, SessionCurrentUser>();
        services.AddScoped<ICurrentCompany, SessionCurrentCompany>();
        // Kept as a singleton; the scan below skips this type so that it does not also get a
        // scoped registration.
        services.AddSingleton<ICompanyContextService, CompanyContextService>();

        // The identity managers, the login service and the claims factory it needs.
        IdentityRegistrar.Register(services);

        MapsterRegistration.AddMapsterMapping(services, typeof(CytaVexCoreModule).Assembly);


        //  Auto-register: every service class in this assembly. 

        services.Scan(scan => scan
            .FromAssemblyOf<CytaVexCoreModule>()
            .AddClasses(c => c.Where(t =>
                !t.IsAbstract
                && t != typeof(CompanyContextService)
                &&
                 (t.Name.EndsWith("Service") ||
                  t.Name.EndsWith("Manager") ||
                  t.Name.EndsWith("Helper"))))
            .AsSelfWithInterfaces()
            .WithScopedLifetime());
    }

}
