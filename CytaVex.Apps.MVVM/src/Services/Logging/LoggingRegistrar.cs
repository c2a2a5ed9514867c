using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.MVVM.Services.Logging;

/// <summary>
/// Puts the application's Serilog logger in the service container, so services that take a
/// <see cref="Serilog.ILogger"/> write to the same file as <see cref="AppLog"/>.
/// </summary>
public static class LoggingRegistrar
{
    public static void Register(IServiceCollection services)
    {
        services.AddLogging();
        // Resolved on each request, so a logger opened after the container was built is used.
        services.AddTransient<Serilog.ILogger>(_ => AppLog.Logger);
    }
}
