using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.Startup;
using CytaVex.Apps.Services;
using CytaVex.Authorization;
using CytaVex.Domain;
using CytaVex.Integration;
using CytaVex.Modularity;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Validations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MapsterMapper;

namespace CytaVex.Apps.Startup;

/// <summary>
/// Bootstraps the generated base. The platform stays feature-agnostic: it discovers installed
/// modules, aggregates their contributions and wires an MVVM host against them.
/// </summary>
public static class AppBootstrapper
{
    /// <summary>
    /// The product this host boots. Must be set by the entry point before
    /// <see cref="InitializeAsync"/> runs.
    /// </summary>
    public static IProductStartup Product { get; set; }

    /// <summary>
    /// The shell's platform profile.
    /// </summary>
    public static PlatformOptions Platform { get; } = new()
    {
        ProductName = "CytaVex",
        ModuleAssemblyPattern = "CytaVex.Modules.*.dll",
    };

    /// <summary>
    /// Starts empty so members read before DiscoverModules runs see no modules rather than null.
    /// </summary>
    public static ModuleCatalog Modules { get; private set; } = new([]);

    public static ViewRegistry Views { get; } = new();

    public static string CurrentConnectionString { get; private set; }

    public static string PluginsDirectory =>
        Path.Combine(AppContext.BaseDirectory, Platform.PluginsFolderName);

    private static CytaVex.Integration.LocalApiHost _apiHost;

    /// <summary>
    /// Order matters: language and settings come before modules, modules before themes and
    /// services, and the database is ready before modules hear that the app started.
    /// </summary>
    public static async Task InitializeAsync()
    {
        // Installed first so a failure in any later ReactiveUI pipeline is already reported.
        InstallGlobalReactiveExceptionHandler();
        var configuration = BuildConfiguration();
        CurrentConnectionString = configuration.GetConnectionString("Default");
        SetLanguage(configuration);

        // Seed the local AI engine URL from config — the packaged default, or a test endpoint injected
        // via appsettings.local.json / Ai__LocalBaseUrl. Only when the user hasn't set one, so
        // we never clobber a customised URL.
        if (AiEngineSeed.Apply(AppSettingsManager.Instance.Settings, configuration["Ai:LocalBaseUrl"]))
            await AppSettingsManager.Instance.SaveSettings();

        AppLog.Information("Configuration built");
        // Must run before BuildServiceProvider, which reads Modules for tools, quick actions,
        // persistence and service registrations.
        DiscoverModules();

        // Register the themes contributed by the modules, then apply the configured theme.
        ThemeService.Instance.LoadUserThemes();
        // User themes are loaded before module themes are registered, and both before the
        // configured theme is applied, so a saved theme name from either source can resolve.
        ThemeService.Instance.RegisterThemes(
            Modules.ThemeContributions.Select(
                t => new ThemeDefinition { Name = t.Name, IsDark = t.IsDark, Colors = new Dictionary<string, string>(t.Colors) }));
        // Start-up runs off the UI thread; the theme changes the application's resources.
        Dispatcher.UIThread.Invoke(() => ThemeService.Instance.ApplyTheme(AppSettingsManager.Instance.Settings.Theme));

        var services = BuildServiceProvider(configuration);
        AppLog.Information("Service container built");
        ApplicationServiceProvider.Initialize(services);
        // The static mapper is set from the container so code outside dependency injection maps
        // with the same configuration.
        AutoMapperConfiguration.ObjectMapper = services.GetRequiredService<IMapper>();

        AppLog.Information("Database migration started");
        // Throws InvalidOperationException when the entry point never set Product.
        await RequireProduct().InitializeDatabaseAsync(services);
        AppLog.Information("Database migration and seeding completed");

        // Modules are notified only after migration and seeding, so they can rely on the database.
        await Modules.NotifyAppStartedAsync(services);
        StartLocalApiIfEnabled(services, configuration);
    }

    /// <summary>
    /// Opt-in local API (<c>Integration:Api:Enabled</c>). Disabled by default.
    /// </summary>
    private static void StartLocalApiIfEnabled(IServiceProvider serviceProvider, IConfiguration configuration)
    {
        // A missing or unparsable flag reads as false, so the API stays off.
        if (!configuration.GetValue<bool>("Integration:Api:Enabled")) return;

        try
        {
            // Falls back to port 47810 when no port is configured.
            var port = configuration.GetValue<int?>("Integration:Api:Port") ?? 47810;
            _apiHost = new LocalApiHost(serviceProvider, Modules.ApiContributions, port, (message, exception) =>
            {
                if (exception is null) AppLog.Information(message);
                else AppLog.Error(exception, message);
            }, configuration.GetValue<string>("Integration:Api:Token"));
            // A startup failure such as a port already in use is logged and swallowed, so the rest
            // of the app keeps running without the API.
            _apiHost.Start();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Local API failed to start");
        }
    }

    public static async Task ShutdownAsync()
    {
        try
        {
            // The API host is disposed before modules are told about shutdown; it is null when the
            // API was never started.
            _apiHost?.Dispose();
            await Modules.NotifyAppShutdownAsync();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Module shutdown failed");
        }
    }

    private static void DiscoverModules()
    {
        // Built-in modules are discovered as assemblies; plugin DLLs are loaded on top.
        // This host stays module-agnostic — it never names a module type.
        var builtIn = ModuleDiscovery.DiscoverInstalledModules(
            Platform.ModuleAssemblyPattern,
            null);
        var plugins = ModuleDiscovery.LoadPluginModules(PluginsDirectory,
            (path, ex) => AppLog.Error(ex, "Failed to load plugin {PluginPath}", path));
        // Built-in modules come first, then plugins; a plugin that fails to load is logged and
        // left out.
        Modules = new ModuleCatalog([.. builtIn, .. plugins]);

        Views.RegisterAll(Modules.ViewRegistrations);
        // Module permissions are registered here, before the service container is built.
        RolePermissions.RegisterModulePermissions(Modules.PermissionContributions.Select(p => p.Name));
        foreach (var module in Modules.Modules)
            AppLog.Information("Module loaded: {ModuleName}", module.Name);
    }

    /// <summary>
    /// Routes unhandled exceptions thrown in ReactiveUI pipelines (which otherwise vanish silently)
    /// to the central log and a friendly dialog. Without this a failure inside a
    /// <c>ReactiveCommand&lt;Unit, Unit&gt;</c> — e.g. loading page data — surfaces nowhere, so the
    /// UI just spins or shows a blank page with no explanation.
    /// </summary>
    private static void InstallGlobalReactiveExceptionHandler()
    {
        RxApp.DefaultExceptionHandler = Observer.Create<Exception>(exception =>
        {
            // Business rule violations are logged; everything else goes to the crash reporter.
            if (exception is AppException)
                AppLog.Error(exception, "Unhandled exception in a ReactiveUI pipeline");
            else
                CrashReporter.Report(exception, "ReactiveCommand", false);

            // The dialog is posted to the UI thread because the exception may arrive on a
            // background thread.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    var owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    // No dialog before a main window exists; the exception has already been logged
                    // or reported above.
                    if (owner is null) return;

                    // Business exceptions carry a localisation key as their message; any other
                    // exception shows a generic text.
                    var message = exception is AppException business
                        ? LanguageLocalizer.Instance[business.Message]
                        : LanguageLocalizer.Instance["UnexpectedError"];
                    var alert = new AlertWindow { DataContext = new AlertWindowViewModel(message) };
                    // The dialog is not awaited so the handler returns at once.
                    _ = alert.ShowDialog(owner);
                }
                catch
                {
                    // Never let the reporter itself throw from a background continuation.
                }
            });
        });
    }

    /// <summary>
    /// Later sources override earlier ones; only appsettings.json is required, so a missing base
    /// file fails startup.
    /// </summary>
    private static IConfiguration BuildConfiguration() =>
        new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            // Local override next to the executable.
            .AddJsonFile("appsettings.local.json", optional: true, reloadOnChange: true)
            // Local override in the writable per-user config folder. A set value here wins over both
            // files above.
            .AddJsonFile(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "CytaVex", "appsettings.local.json"), optional: true, reloadOnChange: true)
            // Process environment variables override all of the files above.
            .AddEnvironmentVariables()
            .Build();

    private static IServiceProvider BuildServiceProvider(IConfiguration configuration)
    {
        var services = new ServiceCollection();
        services.AddSingleton(configuration);
        services.AddSingleton(Views);
        services.AddSingleton(Modules);
        services.AddSingleton(Platform);
        services.AddSingleton<IModuleEventBus, ModuleEventBus>();
        services.AddSingleton<IEntityUi, EntityUiRegistry>();
        services.AddSingleton<AiEnvironment>();
        // Both interfaces resolve to the one AiEnvironment singleton, so consent and environment
        // state are shared.
        services.AddSingleton<Ai.IAiEnvironment>(sp => sp.GetRequiredService<AiEnvironment>());
        services.AddSingleton<Ai.IAiConsentStore>(sp => sp.GetRequiredService<AiEnvironment>());

        // One gate in front of every AI call.
        services.AddSingleton<Ai.AiGate>(sp => new Ai.AiGate(sp.GetRequiredService<Ai.IAiEnvironment>()));
        // The toolbox is built once, on first resolve, from the modules present at that point.
        services.AddSingleton(sp =>
        {
            // Each module contributes its tools under its own AI domain; calls are checked against
            // the user's permissions.
            var tools = new Ai.AiToolbox(PermissionConverter.CheckPermission);
            foreach (var module in Modules.Modules)
                tools.WithAll(module.AiDomain, module.GetAiTools());
            return tools;
        });
        // Quick actions contributed by the modules, gated by the same permission check.
        services.AddScoped(sp => new Ai.AiQuickActionRegistry(sp.GetRequiredService<Ai.AiGate>(), sp.GetRequiredService<Ai.AiClient>(), PermissionConverter.CheckPermission).WithAll(Modules.Modules.SelectMany(module => module.GetAiQuickActions())));
        // Where each module persists the assistant's work.
        foreach (var persistence in Modules.Modules.SelectMany(module => module.GetPluginPersistence()))
            services.AddSingleton<IPluginPersistence>(persistence);
        // Providers are created lazily by the selector, so a key saved while the app is running is
        // picked up without a restart.
        services.AddSingleton<Ai.IAiSecretStore, AiSecretStore>();
        // One HttpClient is shared by every provider the selector creates.
        services.AddSingleton<Ai.IAiProvider>(sp =>
        {
            var secrets = sp.GetRequiredService<Ai.IAiSecretStore>();
            var http = new HttpClient();
            return new Ai.AiProviderSelector(
                secrets,
                () => new Ai.DirectAiProvider(http, () => secrets.ApiKey, "claude-sonnet-5"),
                () => new Ai.ProxyAiProvider(http, new Ai.AiEndpointOptions { LicenceToken = () => null }),
                null,
                () =>
                {
                    var settings = AppSettingsManager.Instance.Settings;
                    // Returns no local provider unless it is enabled and has both a base URL and a
                    // model; the settings are read each time the factory runs.
                    if (!settings.AiLocalEnabled || string.IsNullOrWhiteSpace(settings.AiLocalBaseUrl)
                        || string.IsNullOrWhiteSpace(settings.AiLocalModel)) return null;
                    return new Ai.LocalAiProvider(http, () => new Ai.LocalAiSettings(settings.AiLocalBaseUrl, settings.AiLocalModel, settings.AiLocalEmbeddingModel, settings.AiLocalVisionModel),
                        sp.GetService<IPdfTextReader>() is { } pdfReader ? pdfReader.FullText : null,
                        sp.GetService<IPdfPageRenderer>() is { } pdfRenderer ? pdfRenderer.RenderPages : null);
                });
        });

        // The user id is read on every call rather than captured, so it follows the current
        // session.
        services.AddScoped(sp => new Ai.AiClient(sp.GetRequiredService<Ai.IAiProvider>(), sp.GetRequiredService<Ai.AiGate>(), message => AppLog.Information(message), sp.GetService<Ai.IAiUsageLog>(), () => AppSession.State.UserId));

        // Document comprehension: one cache instance shared by every engine that reads a document.
        services.AddSingleton(_ => new CytaVex.Ai.DocumentReadCache());
        // Scoped, while the cache is a singleton, so what one scope reads is reused by later ones.
        services.AddScoped(sp => new CytaVex.Ai.DocumentUnderstandingService(
            sp.GetRequiredService<CytaVex.Ai.AiClient>(),
            sp.GetService<CytaVex.Ai.IPdfTextReader>(),
            sp.GetService<CytaVex.Ai.IPdfPageRenderer>(),
            sp.GetRequiredService<CytaVex.Ai.DocumentReadCache>()));
        // Both interfaces forward to the scope's single service instance, sharing its cache use
        // and client.
        services.AddScoped<CytaVex.Ai.IDocumentUnderstanding>(sp => sp.GetRequiredService<CytaVex.Ai.DocumentUnderstandingService>());
        services.AddScoped<CytaVex.Ai.IPurchaseDocumentExtractor>(sp => sp.GetRequiredService<CytaVex.Ai.DocumentUnderstandingService>());

        // Scoped with its client. The sharing level is read on every turn rather than captured, so a
        // change takes effect on the next message.
        services.AddScoped(sp => new CytaVex.Ai.AiConversationEngine(
            sp.GetRequiredService<CytaVex.Ai.AiClient>(),
            sp.GetRequiredService<CytaVex.Ai.IAiProvider>(),
            () => sp.GetRequiredService<CytaVex.Ai.IAiConsentStore>().SharingLevel,
            sp.GetRequiredService<CytaVex.Ai.AiToolbox>()));

        services.AddSingleton<IValidationDecisionPublisher>(sp => new ValidationDecisionPublisher(sp.GetRequiredService<IModuleEventBus>()));

        services.AddSingleton<CytaVex.Infrastructure.IConnectionSettingsLauncher, ConnectionSettingsLauncher>();
        services.AddSingleton<AutoUpdateService>();
        LoggingRegistrar.Register(services);

        // Feature services are registered by their owning modules (ModuleCatalog.ConfigureServices
        // below) — adding a module never edits this host.
        RequireProduct().ConfigureHostServices(services, configuration);
        // Host and shell modules register before the discovered modules, whose later registrations
        // win for single-service resolution.
        new CytaVex.Apps.MVVM.CytaVexAppsMvvmModule().ConfigureServices(services, configuration);
        new CytaVexAppsModule().ConfigureServices(services, configuration);
        Modules.ConfigureServices(services, configuration);
        return services.BuildServiceProvider();
    }

    private static IProductStartup RequireProduct() =>
        Product ?? throw new InvalidOperationException($"{nameof(AppBootstrapper)}.{nameof(Product)} must be set by the entry point before the shell boots.");

    private static void SetLanguage(IConfiguration configuration)
    {
        // Resolve the UI language from the user's setting first, then fall back to the system culture,
        // then the config default, and finally English.
        var resolved = IsFrench(AppSettingsManager.Instance.Settings.Language)
                       ?? IsFrench(CultureInfo.CurrentUICulture.Name)
                       ?? IsFrench(configuration.GetValue<string>("DefaultLanguage"))
                       ?? "en";
        LanguageLocalizer.Instance.LoadLanguage(resolved);
    }

    /// <summary>
    /// Normalises a language setting to a two-letter culture (<c>"fr"</c> / <c>"en"</c>), accepting the
    /// culture name itself or a display name ("French", "France", "English"). Returns <c>null</c> when the
    /// value is empty or not a known culture.
    /// </summary>
    private static string IsFrench(string language)
    {
        // Returns null so the caller's chain moves on to the next source.
        if (string.IsNullOrWhiteSpace(language)) return null;
        var value = language.Trim();
        if (value.Equals("French", StringComparison.OrdinalIgnoreCase) || value.Equals("France", StringComparison.OrdinalIgnoreCase)) return "fr";
        if (value.Equals("English", StringComparison.OrdinalIgnoreCase)) return "en";

        try
        {
            // Any known culture other than French maps to "en"; for example "fr-CA" gives "fr" and
            // "de-DE" gives "en".
            return CultureInfo.GetCultureInfo(value).TwoLetterISOLanguageName.Equals("fr", StringComparison.OrdinalIgnoreCase)
                ? "fr"
                : "en";
        }
        catch (CultureNotFoundException)
        {
            // Unknown culture names give null rather than throwing, so startup continues with the
            // next fallback.
            return null;
        }
    }
}

/// <summary>
/// Publishes validation decisions on the in-process <see cref="IModuleEventBus"/>.
/// </summary>
public sealed class ValidationDecisionPublisher : IValidationDecisionPublisher
{
    private readonly IModuleEventBus _bus;

    public ValidationDecisionPublisher(IModuleEventBus bus) => _bus = bus;

    public void Publish(ValidationDecidedEvent evt) => _bus.Publish(evt);
}
