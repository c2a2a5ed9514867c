namespace CytaVex.Modularity;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// A Module of the product: it registers its services and contributes its
/// menu entries, dashboard widgets, endpoints, views, permissions, themes and
/// assistant tools.
/// </summary>
public interface IFeatureModule
{
    string Name { get; }

    IEnumerable<Type> DependsOn { get; }

    void ConfigureServices(IServiceCollection services, IConfiguration configuration);

    Task OnAppStartedAsync(IServiceProvider services);

    Task OnAppShutdownAsync();

    IEnumerable<MenuContribution> GetMenuContributions();

    IEnumerable<DashboardContribution> GetDashboardContributions();

    IEnumerable<ApiContribution> GetApiContributions();

    IEnumerable<ViewRegistration> GetViewRegistrations();

    IEnumerable<PageAlias> GetPageAliases();

    IEnumerable<PermissionContribution> GetPermissionContributions();

    IEnumerable<ThemeContribution> GetThemeContributions();

    /// <summary>
    /// This and the three members that follow have default bodies, so a direct implementer may omit
    /// them. Every other member must be implemented.
    /// </summary>
    IEnumerable<IAiTool> GetAiTools() => Array.Empty<IAiTool>();

    /// <summary>
    /// Null means the module declares no domain for its tools.
    /// </summary>
    AiToolDomain? AiDomain => null;

    IEnumerable<IPluginPersistence> GetPluginPersistence() => Array.Empty<IPluginPersistence>();

    IEnumerable<IAiQuickAction> GetAiQuickActions() => Array.Empty<IAiQuickAction>();
}
