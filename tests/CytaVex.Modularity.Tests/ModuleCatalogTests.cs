/*
 * Exercises ModuleCatalog with small modules declared in the test. The catalog orders modules so
 * that each comes after the modules it DependsOn. It then merges their menu, permission, theme and
 * page-alias contributions, and runs their service configuration and shutdown hooks in that order.
 * A static Calls list records the order of the hooks. A second test checks that a dependency
 * cycle, or two aliases for one page, make the constructor throw.
 */
using CytaVex.Modularity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modularity.Tests;

public sealed class ModuleCatalogTests
{
    /// <summary>
    /// Static and shared by every module instance, so hooks append across tests; the test that
    /// reads it clears it before building its catalog.
    /// </summary>
    private static readonly List<string> Calls = [];

    /// <summary>
    /// Empty types used only as distinct Type keys for menu entries and page aliases.
    /// </summary>
    private sealed class PageA;
    private sealed class PageB;
    private sealed class ChildOfB;

    private sealed class BaseModule : FeatureModuleBase
    {
        public override void ConfigureServices(IServiceCollection services, IConfiguration configuration) => Calls.Add("configure base");
        public override Task OnAppShutdownAsync() { Calls.Add("stop base"); return Task.CompletedTask; }
        public override IEnumerable<MenuContribution> GetMenuContributions() =>
            [new MenuContribution { PageViewModelType = typeof(PageB), Text = "Base page", Order = 20, RequiredPermission = "Pages.Shared" }];
        public override IEnumerable<PermissionContribution> GetPermissionContributions() =>
            [new PermissionContribution { Name = "Pages.Shared", DisplayName = "Declared" }];
        public override IEnumerable<ThemeContribution> GetThemeContributions() =>
            [new ThemeContribution { Name = "Night", Colors = new Dictionary<string, string>() }];
        /// <summary>
        /// Maps ChildOfB to PageB, the key that SecondAliasOfChild also claims.
        /// </summary>
        public override IEnumerable<PageAlias> GetPageAliases() => [new PageAlias(typeof(ChildOfB), typeof(PageB))];
    }

    private sealed class DependentModule : FeatureModuleBase
    {
        /// <summary>
        /// typeof(string) is not a module in the catalog, yet the catalog builds, so a dependency
        /// on a type that is not supplied is tolerated.
        /// </summary>
        public override IEnumerable<Type> DependsOn => [typeof(BaseModule), typeof(string)];
        public override void ConfigureServices(IServiceCollection services, IConfiguration configuration) => Calls.Add("configure dependent");
        public override Task OnAppShutdownAsync() { Calls.Add("stop dependent"); return Task.CompletedTask; }
        public override IEnumerable<MenuContribution> GetMenuContributions() =>
        [
            new MenuContribution { PageViewModelType = typeof(PageA), Text = "First page", Order = 10, RequiredPermission = "Pages.A" },
            new MenuContribution { PageViewModelType = typeof(PageA), Text = "Also shared", Order = 20, RequiredPermission = "Pages.Shared" },
        ];
        public override IEnumerable<ThemeContribution> GetThemeContributions() =>
            [new ThemeContribution { Name = "NIGHT", IsDark = true, Colors = new Dictionary<string, string>() }];
    }

    private sealed class LoopA : FeatureModuleBase { public override IEnumerable<Type> DependsOn => [typeof(LoopB)]; }
    private sealed class LoopB : FeatureModuleBase { public override IEnumerable<Type> DependsOn => [typeof(LoopA)]; }
    private sealed class SecondAliasOfChild : FeatureModuleBase
    {
        public override IEnumerable<PageAlias> GetPageAliases() => [new PageAlias(typeof(ChildOfB), typeof(PageA))];
    }

    [Fact]
    public async Task ContributionsAreAggregatedInDependencyOrder()
    {
        Calls.Clear();
        // The modules are given dependent first, so the base-first order that is expected can only
        // come from the dependency sort.
        var catalog = new ModuleCatalog([new DependentModule(), new BaseModule()]);

        Assert.Equal([typeof(BaseModule), typeof(DependentModule)], catalog.Modules.Select(m => m.GetType()));
        // Menu entries follow Order; equal orders keep the dependency order.
        Assert.Equal(["First page", "Base page", "Also shared"], catalog.MenuContributions.Select(c => c.Text));
        // An explicit permission keeps its display name; a menu-only permission is named after its caption.
        Assert.Equal([("Pages.Shared", "Declared"), ("Pages.A", "First page")],
            catalog.PermissionContributions.Select(p => (p.Name, p.DisplayName)));
        // Theme names compare case-insensitively and the dependency wins.
        Assert.False(Assert.Single(catalog.ThemeContributions).IsDark);
        Assert.Equal(typeof(PageB), catalog.PageAliases[typeof(ChildOfB)]);

        catalog.ConfigureServices(new ServiceCollection(), new ConfigurationBuilder().Build());
        await catalog.NotifyAppShutdownAsync();
        // Configuration runs in dependency order and shutdown runs in reverse, so a dependent
        // module stops before the module it depends on.
        Assert.Equal(["configure base", "configure dependent", "stop dependent", "stop base"], Calls);
    }

    [Fact]
    public void CircularDependenciesAndDoubleAliasesAreRefused()
    {
        // LoopA and LoopB depend on each other, so no order exists and the constructor throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new ModuleCatalog([new LoopA(), new LoopB()]));
        // BaseModule maps ChildOfB to PageB and SecondAliasOfChild maps it to PageA; a second
        // alias for the same page is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => new ModuleCatalog([new BaseModule(), new SecondAliasOfChild()]));
    }
}
