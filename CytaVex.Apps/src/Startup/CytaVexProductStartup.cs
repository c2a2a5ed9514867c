using CytaVex.EntityFrameworkCore;
using CytaVex.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.Startup;

/// <summary>
/// CytaVex itself: the core, platform application, application and database layers, and the
/// database start of <see cref="PlatformDatabaseStartup"/>.
/// </summary>
public sealed class CytaVexProductStartup : IProductStartup
{
    public void ConfigureHostServices(IServiceCollection services, IConfiguration configuration)
    {
        new CytaVexCoreModule().ConfigureServices(services, configuration);
        new PlatformApplicationModule().ConfigureServices(services, configuration);
        new CytaVexApplicationModule().ConfigureServices(services, configuration);
        new CytaVexEntityFrameworkModule().ConfigureServices(services, configuration);
    }

    public Task InitializeDatabaseAsync(IServiceProvider services) => PlatformDatabaseStartup.InitializeAsync(services);
}
