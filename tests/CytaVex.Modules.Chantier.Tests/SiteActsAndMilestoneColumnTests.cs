/*
 * Headless Avalonia tests that open a construction view model in a real window and check what it
 * draws. Each test signs in, seeds a site through the construction service, then builds the view
 * model with Create and shows it through Show. Show resolves the view from the registry, binds it
 * and opens the window. Site names carry a random hex suffix, so searches and lookups only match
 * records this run made. Each test waits through Until for loading and data to appear, then closes
 * its window.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Modules.Chantier.ViewModels;

using static CytaVex.Modules.Chantier.Tests.ChantierJobTests;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>The site acts on the tasks page, and the next milestone in the sites list.</summary>
public class SiteActsAndMilestoneColumnTests
{
    /// <summary>
    /// The property is expression-bodied, so CreatePerCallService runs again on every access; no
    /// service instance is kept between calls.
    /// </summary>
    private static IConstructionAppService Construction => ApplicationServiceProvider.CreatePerCallService<IConstructionAppService>();

    /// <summary>
    /// The suffix is the first 4 of the 32 hex digits of a new GUID's "N" form, as in "Name 3fa8".
    /// The returned id becomes a CarrierRef of kind "site", which is the carrier that phases and
    /// receptions are saved against.
    /// </summary>
    private static async Task<CarrierRef> SiteAsync(string name) =>
        new("site", (await Construction.OpenSiteAsync(name + " " + Guid.NewGuid().ToString("N")[..4])).Id);

    private static Window Show(object viewModel)
    {
        // The view is chosen by the view model's runtime type, not its declared type, so any
        // registered view model works here.
        var view = (Control)AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType());
        // The DataContext is set before the window is shown, so bindings already hold the data on
        // the first layout pass.
        view.DataContext = viewModel;
        var window = new Window { Content = view, Width = 1400, Height = 900 };
        window.Show();
        return window;
    }

    /// <summary>
    /// Only TextBlocks that are effectively visible and whose text matches exactly count, so a
    /// collapsed or truncated copy of the text does not satisfy the check.
    /// </summary>
    private static bool Shows(Window window, string text) =>
        window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text == text);

    // The tasks page of a site shows its acts: a reception drafted there is listed on the page
    [AvaloniaFact]
    public async Task The_tasks_page_shows_the_site_acts()
    {
        await SignedIn.MasterAsync();
        var site = await SiteAsync("Résidence El Djazair");
        // The site gets a phase before the reception is drafted against the same carrier.
        await Construction.SavePhaseAsync(Guid.Empty, site, "Gros œuvre", 1);
        var reception = await ApplicationServiceProvider.CreatePerCallService<IReceptionAppService>()
            .SaveDraftAsync(new SaveReceptionDto { Carrier = site, Kind = ReceptionKind.Provisional, Date = DateTime.Today });
        var page = Create<ConstructionTasksViewModel>(site);
        var window = Show(page);
        // Acts may still be null while loading, hence the null-conditional; the wait ends only
        // once the page is loaded and exactly one reception is listed.
        await Until(() => page.IsLoaded && page.Acts?.Receptions.Count == 1);
        var row = Assert.Single(page.Acts.Receptions);
        // The reception counts as shown once a visible control carries that row as its
        // DataContext, meaning an item container was realised for it.
        await Until(() => window.GetVisualDescendants().OfType<Control>().Any(c => c.IsEffectivelyVisible && c.DataContext == row));
        window.Close();
    }

    // The sites list names each site's next milestone with its date
    [AvaloniaFact]
    public async Task The_sites_list_shows_the_next_milestone()
    {
        await SignedIn.MasterAsync();
        // The name is built here rather than through SiteAsync because the test needs the exact
        // text to search for later.
        var name = "Tour Bab Ezzouar " + Guid.NewGuid().ToString("N")[..4];
        var site = new CarrierRef("site", (await Construction.OpenSiteAsync(name)).Id);
        var phase = await Construction.SavePhaseAsync(Guid.Empty, site, "Fondations", 1);
        await Construction.SaveMilestoneAsync(Guid.Empty, phase.Id, "Dalle coulée", new DateTime(2026, 12, 26));
        var list = Create<ConstructionSitesViewModel>();
        var window = Show(list);
        await Until(() => list.IsLoaded);
        // Search is set only after loading, narrowing the list to this run's site; the next wait
        // expects exactly that one row.
        list.Search = name;
        await Until(() => list.Sites.Count == 1);
        // The expected text is the milestone name, an em dash, then its date written
        // day/month/year.
        await Until(() => Shows(window, "Dalle coulée — 26/12/2026"));
        window.Close();
    }
}
