using CytaVex.Apps.Services;
using CytaVex.Infrastructure;
using CytaVex.Realtime;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Splat;

namespace CytaVex.Apps;

/// <summary>
/// The shell's own registrations, made after the host's and the UI library's and before the
/// discovered modules': the object mappings declared in this assembly, the realtime bus, and the view
/// locator through which ReactiveUI's view hosts find each view model's view.
/// </summary>
public class CytaVexAppsModule
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddMapsterMapping(typeof(CytaVexAppsModule).Assembly);
        services.AddSingleton<IRealtimeBus>(new RealtimeBus(RealtimeBus.ResolveEndpoint(configuration)));
        Locator.CurrentMutable.RegisterConstant<IViewLocator>(new ViewLocator());
    }
}
