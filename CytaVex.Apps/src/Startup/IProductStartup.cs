using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.Startup;

/// <summary>
/// The product a host boots: the services of its own layers, and the database step that runs
/// once the container is built. Set on <see cref="AppBootstrapper.Product"/> by the entry point.
/// </summary>
public interface IProductStartup
{
    void ConfigureHostServices(IServiceCollection services, IConfiguration configuration);

    Task InitializeDatabaseAsync(IServiceProvider services);
}
