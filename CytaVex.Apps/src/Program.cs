/*
 * Entry point. The product startup is assigned to AppBootstrapper before Avalonia is configured
 * and started with the classic desktop lifetime, so it is already set when the application
 * initializes.
 */
using Avalonia;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Startup;

namespace CytaVex.Apps;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        AppBootstrapper.Product = new CytaVexProductStartup();
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .UseReactiveUI()
            .LogToTrace();
}
