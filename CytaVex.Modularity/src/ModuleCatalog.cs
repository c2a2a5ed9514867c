using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modularity;

/// <summary>
/// Aggregates discovered feature modules into DI registrations, <see cref="MenuContribution"/>,
/// <see cref="ViewRegistration"/> and page aliases for the desktop shell.
/// </summary>
public sealed class ModuleCatalog
{
    /// <param name="modules">
    /// May arrive in any order (e.g. from reflection); the catalog resolves them through a topological sort over
    /// <see cref="IFeatureModule.DependsOn"/> so every dependency's <see cref="IFeatureModule.ConfigureServices"/> runs before its dependent's.
    /// </param>
    public ModuleCatalog(IEnumerable<IFeatureModule> modules)
    {
        // Sorting first makes every list below follow dependency order, so a dependency's
        // contributions come before its dependents'.
        Modules = SortByDependencies([.. modules]);

        // OrderBy is stable, so items with equal Order keep the module dependency order.
        MenuContributions = [.. Modules
            .SelectMany(m => m.GetMenuContributions())
            .OrderBy(c => c.Order)];

        ViewRegistrations = [.. Modules.SelectMany(m => m.GetViewRegistrations())];

        // ToDictionary throws ArgumentException if two modules alias the same child view-model
        // type.
        PageAliases = Modules
            .SelectMany(m => m.GetPageAliases())
            .ToDictionary(a => a.ChildViewModelType, a => a.PageViewModelType);

        // Explicit contributions come first, so DistinctBy keeps their display name over a menu
        // caption for the same permission; names compare case-sensitively here, unlike theme
        // names.
        PermissionContributions = [.. Modules
            .SelectMany(m => m.GetPermissionContributions())
            .Concat(MenuContributions
                .Where(c => c.RequiredPermission is not null)
                .Select(c => new PermissionContribution
                {
                    Name = c.RequiredPermission!,
                    DisplayName = c.Text,
                }))
            .DistinctBy(p => p.Name)];

        // When theme names differ only in case, the module earliest in dependency order wins.
        ThemeContributions = [.. Modules
            .SelectMany(m => m.GetThemeContributions())
            .DistinctBy(t => t.Name, StringComparer.OrdinalIgnoreCase)];

        DashboardContributions = [.. Modules
            .SelectMany(m => m.GetDashboardContributions())
            .OrderBy(c => c.Order)];

        ApiContributions = [.. Modules.SelectMany(m => m.GetApiContributions())];
    }

    public IReadOnlyList<ThemeContribution> ThemeContributions { get; }
    public IReadOnlyList<DashboardContribution> DashboardContributions { get; }
    public IReadOnlyList<ApiContribution> ApiContributions { get; }


    public IReadOnlyList<IFeatureModule> Modules { get; }

    public IReadOnlyList<MenuContribution> MenuContributions { get; }

    public IReadOnlyList<ViewRegistration> ViewRegistrations { get; }

    /// <summary>Maps a child view-model (e.g. <c>ContractSubItemVM</c>) to its hosting page view-model (<c>MainContractVM</c>).</summary>
    public IReadOnlyDictionary<Type, Type> PageAliases { get; }

    /// <summary>
    /// Every permission the loaded modules declare — their explicit <see cref="IFeatureModule.GetPermissionContributions"/> plus every
    /// <see cref="MenuContribution.RequiredPermission"/> (displayed with its caption) — deduplicated by <see cref="PermissionContribution.Name"/>.
    /// </summary>
    public IReadOnlyList<PermissionContribution> PermissionContributions { get; }

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        foreach (var module in Modules)
            module.ConfigureServices(services, configuration);
    }

    public async Task NotifyAppStartedAsync(IServiceProvider services)
    {
        // start order follows the dependency resolution from the topological sort
        foreach (var module in Modules)
            await module.OnAppStartedAsync(services);
    }

    public async Task NotifyAppShutdownAsync()
    {
        // stop in reverse: dependents wind down before their dependencies
        foreach (var module in Modules.Reverse())
            await module.OnAppShutdownAsync();
    }

    private static IReadOnlyList<IFeatureModule> SortByDependencies(List<IFeatureModule> modules)
    {
        // Two instances of the same module type make ToDictionary throw.
        var byType = modules.ToDictionary(m => m.GetType());
        var sorted = new List<IFeatureModule>(modules.Count);
        var visiting = new HashSet<Type>();   // current DFS path — cycle guard
        var visited = new HashSet<Type>();

        void Visit(IFeatureModule module)
        {
            var moduleType = module.GetType();
            if (visited.Contains(moduleType))
                return;                        // already registered
            // Add fails only when the type is already on the current path, which means a cycle.
            if (!visiting.Add(moduleType))
                throw new InvalidOperationException($"Circular module dependency detected involving '{module.Name}'.");

            foreach (var dependency in module.DependsOn)
            {
                // only enforce ordering for dependencies that are actually present in this catalog;
                // a dependency on an unloaded host/shell module is simply ignored
                if (byType.TryGetValue(dependency, out var dependencyModule))
                    Visit(dependencyModule);
            }

            // The module is added only after all its dependencies, giving post-order: for A
            // depending on B, sorted is [B, A] whichever is passed first.
            visiting.Remove(moduleType);
            visited.Add(moduleType);
            sorted.Add(module);
        }

        // The outer loop reaches modules nothing depends on; visited stops any module from being
        // added twice.
        foreach (var module in modules)
            Visit(module);

        return sorted;
    }
}
