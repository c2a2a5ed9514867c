using System.Reactive.Linq;
using ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modularity;

namespace CytaVex.Modules.Home;

/// <summary>
/// Utilities for navigating to contributed pages from the menu.
/// </summary>
public static class ContributedPages
{
    /// <summary>
    /// Navigates to a contributed page by the name of its ViewModel type.
    /// Resolves the type from the ModuleCatalog menu contributions,
    /// creates the instance via the service provider (with injected dependencies), and navigates.
    /// </summary>
    public static async Task OpenAsync(IScreen screen, string pageViewModelTypeName)
    {
        // Declared outside the try so the lookup result survives past the catch; an unresolvable
        // catalog leaves the method without navigating.
        Type? vmType;
        try
        {
            var catalog = ApplicationServiceProvider.ResolveService<ModuleCatalog>();

            // Matches on the short type name only, so the first contribution wins if two modules
            // share a name; an unknown name yields null.
            vmType = catalog.MenuContributions
                .Select(c => c.PageViewModelType)
                .FirstOrDefault(t => t.Name == pageViewModelTypeName);
        }
        catch (InvalidOperationException)
        {
            // Catalog not resolvable in this context
            return;
        }

        if (vmType is null)
            return;

        // The screen is passed as a constructor argument so the page can route back through the
        // same router.
        var vmObj = ApplicationServiceProvider.CreateInstance(vmType, [screen]);
        await screen.Router.Navigate.Execute((IRoutableViewModel)vmObj);
    }
}
