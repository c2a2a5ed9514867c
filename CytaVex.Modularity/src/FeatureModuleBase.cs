/*
 * Gives a Module default behaviour so it overrides only what it contributes: every contribution
 * list is empty, the AI domain is null, and the start and shutdown hooks finish at once. Service
 * registration defaults to the conventions applied to the concrete subclass's assembly, because
 * GetType() resolves to the derived type.
 */
namespace CytaVex.Modularity;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// A Module that contributes nothing until it overrides what it needs. Its
/// name is its assembly's, and its services are registered by convention
/// from its assembly.
/// </summary>
public abstract class FeatureModuleBase : IFeatureModule
{
    /// <summary>
    /// Uses the assembly's simple name and falls back to the class name only when the assembly
    /// reports none, so two Modules in one assembly share a name unless one overrides it.
    /// </summary>
    public virtual string Name => GetType().Assembly.GetName().Name ?? GetType().Name;

    public virtual IEnumerable<Type> DependsOn => Array.Empty<Type>();

    /// <summary>
    /// An override that still wants convention registration must call this base method.
    /// </summary>
    public virtual void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        ModuleConventions.RegisterFeatureDefaults(services, GetType().Assembly);
    }

    public virtual Task OnAppStartedAsync(IServiceProvider services) => Task.CompletedTask;

    public virtual Task OnAppShutdownAsync() => Task.CompletedTask;

    public virtual IEnumerable<MenuContribution> GetMenuContributions() => Array.Empty<MenuContribution>();

    public virtual IEnumerable<DashboardContribution> GetDashboardContributions() => Array.Empty<DashboardContribution>();

    public virtual IEnumerable<IAiTool> GetAiTools() => Array.Empty<IAiTool>();

    public virtual AiToolDomain? AiDomain => null;

    public virtual IEnumerable<IAiQuickAction> GetAiQuickActions() => Array.Empty<IAiQuickAction>();

    public virtual IEnumerable<ApiContribution> GetApiContributions() => Array.Empty<ApiContribution>();

    public virtual IEnumerable<ViewRegistration> GetViewRegistrations() => Array.Empty<ViewRegistration>();

    public virtual IEnumerable<PageAlias> GetPageAliases() => Array.Empty<PageAlias>();

    public virtual IEnumerable<PermissionContribution> GetPermissionContributions() => Array.Empty<PermissionContribution>();

    public virtual IEnumerable<ThemeContribution> GetThemeContributions() => Array.Empty<ThemeContribution>();
}
