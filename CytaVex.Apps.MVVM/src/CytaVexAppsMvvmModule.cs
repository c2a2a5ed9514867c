using CytaVex.Apps.MVVM.Activation;
using CytaVex.Apps.MVVM.Services.Statistics;
using CytaVex.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace CytaVex.Apps.MVVM;

/// <summary>
/// Registers this library's services with the host's container: the licence service and the
/// object mappings of this assembly; and starts the statistics relay.
/// </summary>
public class CytaVexAppsMvvmModule
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        var thisAssembly = typeof(CytaVexAppsMvvmModule).Assembly;

        services.AddMapsterMapping(thisAssembly);
        services.TryAddSingleton<ICryptlexService, CryptlexService>();

        // Starts handing statistics updates on to the modules.
        _ = StatisticsService.Instance;
    }
}
