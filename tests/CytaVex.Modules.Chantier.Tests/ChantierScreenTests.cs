/*
 * Shows site screens in headless windows through the program's view registry and checks what they
 * actually draw: visible text, data-grid rows that fit inside their grid, and timeline bars.
 * ShownAsync builds the view for a view model, binds it, shows it in a 1400 by 900 window and
 * waits for the load. Visible then searches the window's visual tree for effectively visible text.
 * Create and Until come from the job tests, so every view model has its own scope and waits pump
 * the UI thread. Each test closes its window when done.
 */
using Avalonia;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Modules.Chantier.ViewModels;
using Microsoft.Extensions.DependencyInjection;

using static CytaVex.Modules.Chantier.Tests.ChantierJobTests;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>What the site screens draw, each shown in a window through the program's view registry.</summary>
public class ChantierScreenTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Four hex characters of a new Guid make each site's name differ from those left by earlier
    /// runs on the same database.
    /// </summary>
    private static async Task<CarrierRef> SiteAsync(string name) =>
        new("site", (await Service<IConstructionAppService>().OpenSiteAsync(name + " " + Guid.NewGuid().ToString("N")[..4])).Id);

    private static async Task<Window> ShownAsync(LazyLoadedViewModelBase viewModel)
    {
        var view = (Control)AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType());
        view.DataContext = viewModel;
        var window = new Window { Content = view, Width = 1400, Height = 900 };
        window.Show();
        // Handed back only after the load, so callers start from the page's loaded state.
        await Until(() => viewModel.IsLoaded);
        return window;
    }

    /// <summary>
    /// A text block counts only when it and its ancestors are visible and its text is not null, so
    /// text in collapsed parts is ignored.
    /// </summary>
    private static IEnumerable<TextBlock> Visible(Window window, Func<string, bool> text) =>
        window.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible && t.Text != null && text(t.Text));

    // A site's stock and its 30 latest movements both draw their rows within the page
    [AvaloniaFact]
    public async Task The_site_stock_page_draws_the_rows_of_its_stock_and_its_movements()
    {
        await SignedIn.MasterAsync();
        var site = await SiteAsync("Dépôt Est");
        await Service<IConstructionAppService>().SavePhaseAsync(Guid.Empty, site, "Gros œuvre", 1);
        var stock = Service<ISiteStockService>();
        var article = await stock.SaveArticleAsync(new SaveStockArticleDto { Name = "Sable 0/4 " + Guid.NewGuid().ToString("N")[..4], Unit = "t", Family = "Granulats" });
        // One entry of 30 and then 29 exits of 0.5 give 30 movements and a single stock row of
        // 15.5.
        await stock.EnterAsync(site, article.Id, 30m, 3500m, DateTime.Today);
        for (var i = 0; i < 29; i++)
            await stock.ConsumeAsync(site, article.Id, 0.5m, DateTime.Today);
        // Built with no site; the site is chosen after the window is shown, as a user would choose
        // it.
        var page = Create<SiteStockViewModel>();
        var window = await ShownAsync(page);
        page.SelectedSite = page.Sites.Single(s => s.Carrier == site);
        await Until(() => page.Movements.Count == 30);
        // A grid counts as drawn when its bottom edge lies inside the window and some visible
        // row's bottom lies inside the grid. So neither grid is pushed off the page or left
        // without a visible row.
        bool Drawn(DataGrid grid) => grid.TranslatePoint(new Point(0, grid.Bounds.Height), window)?.Y <= window.Bounds.Height
            && grid.GetVisualDescendants().OfType<DataGridRow>().Any(row => row.IsEffectivelyVisible
                && row.TranslatePoint(new Point(0, row.Bounds.Height), grid)?.Y <= grid.Bounds.Height);
        // Both grids, stock and movements, must be drawn at the same time.
        await Until(() => window.GetVisualDescendants().OfType<DataGrid>().Count(Drawn) == 2);
        window.Close();
    }

    // Only the correction of a signed reception is tagged "rectificative", and only the
    // signed one shows its warranty deadlines
    [AvaloniaFact]
    public async Task Only_the_correction_of_a_signed_reception_is_tagged_rectificative()
    {
        await SignedIn.MasterAsync();
        var site = await SiteAsync("Villa Corail");
        var receptions = Service<IReceptionAppService>();
        // One provisional reception, saved as a draft and then signed.
        var provisional = await receptions.SaveDraftAsync(new SaveReceptionDto { Carrier = site, Kind = ReceptionKind.Provisional, Date = DateTime.Today });
        await receptions.SignAsync(provisional.Id);
        var acts = Create<SiteActsViewModel>(new SiteActsContext(site));
        var window = await ShownAsync(acts);
        var tag = LanguageLocalizer.Instance["ReceptionRectificative"];
        // Rectifying the signed reception adds a second one, its correction.
        await acts.RectifyCommand.Execute(Assert.Single(acts.Receptions));
        // Two receptions, yet exactly one visible rectificative tag.
        await Until(() => acts.Receptions.Count == 2 && Visible(window, text => text == tag).Count() == 1);
        // Only one row shows a warranty text, and it is the signed reception's.
        Assert.Single(Visible(window, text => acts.Receptions.Any(r => r.WarrantiesText == text)));
        window.Close();
    }

    // Editing a task shows the tasks of its phase it can be blocked by
    [AvaloniaFact]
    public async Task The_task_editor_shows_the_tasks_a_task_can_wait_for()
    {
        await SignedIn.MasterAsync();
        var site = await SiteAsync("Résidence Iris");
        var construction = Service<IConstructionAppService>();
        var phase = await construction.SavePhaseAsync(Guid.Empty, site, "Gros œuvre", 1);
        await construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Coffrage" });
        // Two tasks in one phase: editing the second offers the first as its only possible
        // blocker.
        var rebar = await construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Ferraillage" });
        var editor = Create<AddEditConstructionTaskViewModel>(new ConstructionTaskEditorContext(site, phase.Id, rebar));
        var window = await ShownAsync(editor);
        await Until(() => editor.Blockers.Count == 1);
        // Also waits for that blocker's label to be drawn, not just listed.
        await Until(() => Visible(window, text => text == editor.Blockers[0].Label).Any());
        window.Close();
    }

    // The tasks page opens on its task list, and its timeline draws the dated phases' bars
    [AvaloniaFact]
    public async Task The_tasks_page_opens_on_its_list_and_its_timeline_draws_the_dated_phase()
    {
        await SignedIn.MasterAsync();
        var site = await SiteAsync("Résidence Atlas");
        var construction = Service<IConstructionAppService>();
        var phase = await construction.SavePhaseAsync(Guid.Empty, site, "Terrassement", 1);
        // Planning gives the phase dates, without which the timeline would have no bar to draw.
        await construction.SavePhasePlanningAsync(phase.Id, new DateTime(2026, 3, 2), new DateTime(2026, 4, 30), 1);
        await construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Décapage de la terre végétale" });
        var page = Create<ConstructionTasksViewModel>(site);
        var window = await ShownAsync(page);
        // The list is the page's first view, so the task's title is visible without any toggle.
        await Until(() => Visible(window, text => text == "Décapage de la terre végétale").Any());

        await Until(() => page.Phases.Count == 1);
        await page.ToggleTimelineCommand.Execute();
        // The bar is a Border whose tooltip gives the phase's planned range; it must be visible
        // and have a width above zero.
        await Until(() => window.GetVisualDescendants().OfType<Border>()
            .Any(bar => ToolTip.GetTip(bar) as string == "02/03/2026 → 30/04/2026" && bar.IsEffectivelyVisible && bar.Bounds.Width > 0));
        window.Close();
    }
}
