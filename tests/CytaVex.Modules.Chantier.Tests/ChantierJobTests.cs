/*
 * Tests the construction-site module end to end, on view models and services built the way the
 * running program builds them. Each view model comes from `Create`, which resolves it in a fresh
 * dependency-injection scope so concurrent page loads never share one database context. Tests then
 * drive the page with `Until`, which pumps the Avalonia UI dispatcher and polls until a condition
 * holds. `Hold` wraps a service in a `DispatchProxy` that keeps chosen async answers back until
 * released, to stage a late reply. `Create` and `Until` are also imported statically by the
 * accounting summary tests.
 */
using System.Reactive.Linq;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Modules.Chantier.Services;
using CytaVex.Modules.Chantier.ViewModels;
using CytaVex.Modules.Chantier.Views;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>Jobs of the construction-site module, through its view models and services as the program joins them.</summary>
public class ChantierJobTests
{
    /// <summary>A service of its own scope (its own database context), so the test's reads never run into a page's load.</summary>
    private static IConstructionAppService Construction => ApplicationServiceProvider.CreatePerCallService<IConstructionAppService>();

    /// <summary>
    /// Opens a site through a fresh per-call service and wraps its id in a `CarrierRef` of kind
    /// "site", the form the pages and stock services take a site in.
    /// </summary>
    private static async Task<CarrierRef> NewSiteAsync(string name) =>
        new("site", (await Construction.OpenSiteAsync(name)).Id);

    /// <summary>
    /// A view model built as the program builds it, on services of a scope of its own: pages the
    /// program has open at once share the root database context, and their loads would collide.
    /// </summary>
    internal static T Create<T>(params object[] args) =>
        (T)ActivatorUtilities.CreateInstance(ApplicationServiceProvider.CreateScope().ServiceProvider, typeof(T), args);

    /// <summary>
    /// Polls at most 200 rounds of 25 ms, about five seconds plus the time the jobs take, then
    /// asserts once more, so a condition that never comes true fails the test instead of hanging
    /// it.
    /// </summary>
    internal static async Task Until(Func<bool> done)
    {
        // The condition is checked before each round, so an already-true condition returns without
        // running any UI jobs.
        for (var i = 0; i < 200 && !done(); i++)
        {
            // Runs queued UI-thread work synchronously, so continuations and property updates
            // posted to the dispatcher by the page take effect between polls.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    /// <summary>
    /// A page's service whose answers that <c>held</c> picks (by member name and arguments) wait
    /// until <see cref="ReleaseAsync"/>: the slow answer for a site the user has already left.
    /// </summary>
    public sealed class Hold(Func<string, object[], bool> held)
    {
        /// <summary>
        /// Picks which calls to hold from the member name and the call's arguments.
        /// </summary>
        private readonly Func<string, object[], bool> _held = held;
        /// <summary>
        /// One completion source shared by every held call, so a release lets them all through at
        /// once.
        /// </summary>
        private readonly TaskCompletionSource _release = new();
        /// <summary>
        /// Every held answer is recorded here; nothing removes entries, so `Waiting` counts calls
        /// held so far, including released ones.
        /// </summary>
        private readonly List<Task> _answers = [];

        public int Waiting => _answers.Count;

        /// <summary>
        /// `DispatchProxy.Create` requires `T` to be an interface, and `Set` must run before the
        /// proxy is handed out, because `Invoke` reads `_hold` on every call.
        /// </summary>
        public T Over<T>(T service)
        {
            var proxy = DispatchProxy.Create<T, Holding>();
            ((Holding)(object)proxy).Set(service, this);
            return proxy;
        }

        /// <summary>Lets the held answers through and waits until the page has taken them in.</summary>
        public async Task ReleaseAsync()
        {
            // `SetResult` throws if called a second time, so a `Hold` can be released only once.
            _release.SetResult();
            // Waits for the held calls to finish, including the real service call each makes after
            // release, before the dispatcher is pumped so the page processes their results.
            await Task.WhenAll(_answers);
            Dispatcher.UIThread.RunJobs();
        }

        public class Holding : DispatchProxy
        {
            private object _service;
            private Hold _hold;

            internal void Set(object service, Hold hold) => (_service, _hold) = (service, hold);

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Calls the predicate does not pick go straight to the wrapped service and return
                // its result unchanged.
                if (!_hold._held(method.Name, args)) return Call(method, args);
                // A held member must return `Task<T>`: its single generic argument is used to
                // close `Later<TResult>` by reflection, so the caller gets a task of the exact
                // type it awaits.
                var answer = (Task)typeof(Holding).GetMethod(nameof(Later), BindingFlags.NonPublic | BindingFlags.Instance)!
                    .MakeGenericMethod(method.ReturnType.GetGenericArguments()[0]).Invoke(this, [method, args])!;
                // Recording the task is what makes `Waiting` rise, which a test can poll to know
                // the page's request is now held.
                _hold._answers.Add(answer);
                return answer;
            }

            private async Task<TResult> Later<TResult>(MethodInfo method, object[] args)
            {
                // The real service is only called after release, so the wrapped call does not
                // start until then.
                await _hold._release.Task;
                // `Call` returns the service's result as `object`; it is cast back to the typed
                // task and awaited.
                return await (Task<TResult>)Call(method, args);
            }

            /// <summary>
            /// Reflection wraps a thrown exception in `TargetInvocationException`; rethrowing the
            /// inner one lets the caller see the service's own exception type.
            /// </summary>
            private object Call(MethodInfo method, object[] args)
            {
                try { return method.Invoke(_service, args); }
                catch (TargetInvocationException e) { throw e.InnerException!; }
            }
        }
    }

    [AvaloniaFact]
    public async Task The_module_puts_its_pages_in_the_menu_of_the_master_page()
    {
        var master = await SignedIn.MasterAsync();
        // Each menu item carries the view-model type it opens; the module is expected to
        // contribute all five pages.
        var pages = master.MenuItems.Select(item => item.Type).ToList();
        Assert.Contains(typeof(ConstructionSitesViewModel), pages);
        Assert.Contains(typeof(ConstructionTasksViewModel), pages);
        Assert.Contains(typeof(SiteJournalViewModel), pages);
        Assert.Contains(typeof(SiteStockViewModel), pages);
        Assert.Contains(typeof(TimeSheetViewModel), pages);

        await master.NavigateToPageAsync(typeof(ConstructionSitesViewModel));
        // The page navigated to last sits at the end of the navigation stack.
        Assert.IsType<ConstructionSitesViewModel>(master.Router.NavigationStack[^1]);
    }

    [AvaloniaFact]
    public async Task A_standalone_site_needs_a_name_then_is_listed_as_standalone()
    {
        await SignedIn.MasterAsync();
        var editor = Create<AddEditConstructionSiteViewModel>();
        // A name of only spaces counts as missing: confirming creates nothing and sets the
        // localized name-required message.
        editor.Name = "  ";
        await editor.ConfirmCommand.Execute();
        Assert.Null(editor.Created);
        Assert.Equal(LanguageLocalizer.Instance["ConstructionSiteNameRequired"], editor.ErrorMessage);

        editor.Name = "Résidence des Pins";
        await editor.ConfirmCommand.Execute();
        Assert.NotNull(editor.Created);
        // A site enters the overview with its first phase.
        await Construction.SavePhaseAsync(Guid.Empty, new CarrierRef("site", editor.Created.Id), "Terrassement", 1);

        var list = Create<ConstructionSitesViewModel>();
        await Until(() => list.IsLoaded);
        var row = Assert.Single(list.Sites, site => site.SiteName == "Résidence des Pins");
        Assert.True(row.IsStandalone);

        // Under the "Late" filter the new site drops out of the list.
        list.Filter = "Late";
        Assert.DoesNotContain(list.Sites, site => site.SiteName == "Résidence des Pins");
    }

    // A phase's progress, and the reason a lowered progress needs
    [AvaloniaFact]
    public async Task A_lowered_phase_progress_waits_for_a_reason_before_it_is_saved()
    {
        await SignedIn.MasterAsync();
        var site = await NewSiteAsync("Villa Horizon");
        var phase = await Construction.SavePhaseAsync(Guid.Empty, site, "Gros œuvre", 1);
        // Progress is set to 60 directly through the service, so the page starts from a stored
        // value.
        await Construction.SetPhaseProgressAsync(phase.Id, 60);
        var page = Create<ConstructionTasksViewModel>(site);
        // The page is ready only once its nested acts panel has loaded too.
        await Until(() => page.IsLoaded && page.Acts?.IsLoaded == true);
        var card = Assert.Single(page.Phases);
        Assert.Equal(60, card.ProgressPercent);

        // Lowering 60 to 40 does not save; it puts the card into correction mode, and the store
        // still holds 60 until a reason is confirmed.
        card.ProgressPercent = 40;
        await Until(() => card.IsCorrecting);
        Assert.Equal(60, (await Construction.GetPhasesAsync(site))[0].ProgressPercent);

        card.CorrectionReasonInput = "Erreur de saisie";
        // Confirming with a reason stores both the lowered progress and the reason text.
        await page.ConfirmCorrectionCommand.Execute(card);
        var saved = (await Construction.GetPhasesAsync(site))[0];
        Assert.Equal(40, saved.ProgressPercent);
        Assert.Equal("Erreur de saisie", saved.ProgressCorrectionReason);
    }

    // A milestone added and reached from the page; an overdue one reaches the bell
    [AvaloniaFact]
    public async Task Milestones_are_added_reached_and_an_overdue_one_is_announced()
    {
        await SignedIn.MasterAsync();
        var site = await NewSiteAsync("Les Terrasses");
        await Construction.SavePhaseAsync(Guid.Empty, site, "Fondations", 1);
        var page = Create<ConstructionTasksViewModel>(site);
        await Until(() => page.IsLoaded && page.Acts?.IsLoaded == true);

        await page.BeginAddMilestoneCommand.Execute();
        page.NewMilestoneName = "Dalle coulée";
        // A date three days in the past makes the milestone overdue as soon as it is added.
        page.NewMilestoneDate = DateTime.Today.AddDays(-3);
        await page.AddMilestoneCommand.Execute();
        var milestone = Assert.Single(page.Milestones);
        Assert.True(milestone.IsOverdue);

        // The alert service reads through its own scope; its notification carries the milestone's
        // name as title and its due date as time.
        var alerts = await ApplicationServiceProvider.CreatePerCallService<OverdueMilestoneAlertService>().GetNotificationsAsync();
        var alert = Assert.Single(alerts, a => a.Title == "Dalle coulée");
        Assert.Equal(DateTime.Today.AddDays(-3), alert.At);

        await page.ConfirmReachCommand.Execute(milestone);
        Assert.True(Assert.Single(page.Milestones).IsReached);
    }

    [AvaloniaFact]
    public async Task A_day_of_the_site_journal_is_written_closed_and_listed()
    {
        await SignedIn.MasterAsync();
        var site = await NewSiteAsync("Chantier du Port");
        var journals = ApplicationServiceProvider.CreatePerCallService<ISiteJournalService>();
        // A journal day is composed for a site and date, filled, saved to obtain an id, then
        // closed by that id; the page must show it closed with a closing time.
        var day = await journals.ComposeAsync(site, DateTime.Today);
        day.Weather = "Ensoleillé";
        day.HeadCount = 6;
        day.Lines.Add(new SiteJournalLineDto { Kind = SiteJournalLineKind.Work, Text = "Coffrage des poteaux" });
        var saved = await journals.SaveAsync(day);
        await journals.CloseAsync(saved.Id);

        var page = Create<SiteJournalViewModel>(site);
        await Until(() => page.IsLoaded);
        var row = Assert.Single(page.Rows);
        Assert.True(row.Dto.IsClosed);
        Assert.NotNull(row.Dto.ClosedAt);
        Assert.True(page.HasSite);
    }

    // An entry needs a quantity; an exit beyond the stock asks for a reason before it passes
    [AvaloniaFact]
    public async Task Site_stock_takes_entries_and_refuses_an_exit_beyond_stock_without_a_reason()
    {
        await SignedIn.MasterAsync();
        var site = await NewSiteAsync("Dépôt Nord");
        await Construction.SavePhaseAsync(Guid.Empty, site, "Maçonnerie", 1);
        // A stock panel takes the selected site plus the list of sites to choose from; here both
        // are the one test site.
        var context = new StockPanelContext(new SiteOption(site, "Dépôt Nord"), [new SiteOption(site, "Dépôt Nord")]);
        await ApplicationServiceProvider.CreatePerCallService<ISiteStockService>().SaveArticleAsync(
            new SaveStockArticleDto { Name = "Ciment CPJ 42.5", Unit = "sac", Family = "Liants" });
        var entry = Create<StockEntryViewModel>(context);
        await Until(() => entry.Articles.Any(a => a.Name == "Ciment CPJ 42.5"));
        entry.SelectedArticle = entry.Articles.First(a => a.Name == "Ciment CPJ 42.5");
        entry.UnitCostText = "8,50";
        await entry.SaveCommand.Execute();
        // Saving with a unit cost but no quantity is refused with the positive-quantity message.
        Assert.Equal(LanguageLocalizer.Instance["StockNeedsPositiveQuantity"], entry.Message);

        entry.QuantityText = "12,5";
        await entry.SaveCommand.Execute();
        var stock = Assert.Single(await ApplicationServiceProvider.CreatePerCallService<ISiteStockService>().GetStockAsync(site));
        // The quantity text "12,5" is entered as 12.5 in stock.
        Assert.Equal(12.5m, stock.Quantity);

        var exit = Create<StockExitViewModel>(context);
        // The panel reads articles, then the site's phases (an exit is booked to a phase).
        await Until(() => exit.Articles.Count > 0 && exit.Phases.Count == 1);
        exit.SelectedArticle = exit.Articles.First(a => a.Id == stock.ArticleId);
        // Taking out 20 when 12.5 is in stock makes the first save ask for an override reason
        // instead of booking.
        exit.QuantityText = "20";
        await exit.SaveCommand.Execute();
        Assert.True(exit.IsOverrideAsked);
        exit.OverrideReason = "Livraison non saisie";
        await exit.SaveCommand.Execute();
        // With a reason the exit passes and stock goes below zero: 12.5 − 20 = −7.5.
        Assert.Equal(-7.5m, Assert.Single(await ApplicationServiceProvider.CreatePerCallService<ISiteStockService>().GetStockAsync(site)).Quantity);
    }

    // A delivery of a new article refused for its quantity creates no article, so the corrected one passes
    [AvaloniaFact]
    public async Task A_new_article_delivery_refused_then_corrected_is_entered_once()
    {
        await SignedIn.MasterAsync();
        var site = await NewSiteAsync("Dépôt Est");
        var stock = ApplicationServiceProvider.CreatePerCallService<ISiteStockService>();
        // A second article with a random suffix gives `Until` a known article to wait for; the
        // suffix keeps names from clashing with earlier runs.
        var other = await stock.SaveArticleAsync(new SaveStockArticleDto { Name = "Sable " + Guid.NewGuid().ToString("N")[..4], Unit = "t" });
        var entry = Create<StockEntryViewModel>(new StockPanelContext(new SiteOption(site, "Dépôt Est"), [new SiteOption(site, "Dépôt Est")]));
        await Until(() => entry.Articles.Any(a => a.Id == other.Id));
        entry.IsNewArticle = true;
        entry.NewName = "Parpaing 20 " + Guid.NewGuid().ToString("N")[..4];
        entry.NewUnit = "u";
        entry.UnitCostText = "1,20";
        await entry.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["StockNeedsPositiveQuantity"], entry.Message);

        entry.QuantityText = "100";
        await entry.SaveCommand.Execute();
        Assert.Equal(100m, Assert.Single(await stock.GetStockAsync(site)).Quantity);
        // Exactly one article of this name after a refused save and a passing one shows the
        // refused save created none.
        Assert.Single(await stock.GetArticlesAsync(), a => a.Name == entry.NewName);
    }

    // The movements shown are those of the site chosen last, though the site left answers later
    [AvaloniaFact]
    public async Task Site_stock_shows_the_movements_of_the_site_chosen_last()
    {
        await SignedIn.MasterAsync();
        var stock = ApplicationServiceProvider.CreatePerCallService<ISiteStockService>();
        async Task<(CarrierRef Site, string Article)> StockedSiteAsync(string name, string article)
        {
            var site = await NewSiteAsync(name);
            await Construction.SavePhaseAsync(Guid.Empty, site, "Gros œuvre", 1);
            var saved = await stock.SaveArticleAsync(new SaveStockArticleDto { Name = article, Unit = "t", Family = "Granulats" });
            await stock.EnterAsync(site, saved.Id, 5m, 40m, DateTime.Today);
            return (site, article);
        }
        var (left, _) = await StockedSiteAsync("Dépôt Sud", "Gravier 6/10");
        var (chosen, chosenArticle) = await StockedSiteAsync("Dépôt Ouest", "Sable 0/2");
        // Only movement reads for the site that will be left are held; reads for the chosen site
        // answer at once.
        var hold = new Hold((name, args) => name == nameof(ISiteStockService.GetMovementsAsync) && (CarrierRef)args[0] == left);
        var page = Create<SiteStockViewModel>(hold.Over(stock));
        await Until(() => page.IsLoaded);

        page.SelectedSite = page.Sites.Single(s => s.Carrier == left);
        // Waiting for one held call proves the page has already asked for the left site's
        // movements.
        await Until(() => hold.Waiting == 1);
        page.SelectedSite = page.Sites.Single(s => s.Carrier == chosen);
        // The chosen site's movements show while the left site's answer is still held.
        await Until(() => page.Movements.Count == 1 && page.Movements[0].ArticleName == chosenArticle);
        // Releasing now delivers the left site's answer last, which must not overwrite the chosen
        // site's list.
        await hold.ReleaseAsync();

        Assert.Equal(chosenArticle, Assert.Single(page.Movements).ArticleName);
    }

    // An entry into an overdrawn site is valued at its own cost
    [AvaloniaFact]
    public async Task An_entry_into_an_overdrawn_site_starts_the_average_from_its_own_cost()
    {
        await SignedIn.MasterAsync();
        var site = await NewSiteAsync("Dépôt Sud");
        var stock = ApplicationServiceProvider.CreatePerCallService<ISiteStockService>();
        var article = await stock.SaveArticleAsync(new SaveStockArticleDto { Name = "Sable 0/4 " + Guid.NewGuid().ToString("N")[..4], Unit = "t", Family = "Granulats" });
        // Worked case: 4 in at cost 5, then 10 out leaves −6; 10 more in at cost 8 leaves 4,
        // valued at 8 alone, with no blending of the earlier cost 5.
        await stock.EnterAsync(site, article.Id, 4m, 5m, new DateTime(2026, 1, 5));
        await stock.ConsumeAsync(site, article.Id, 10m, new DateTime(2026, 1, 6), overrideReason: "Livraison non saisie");
        await stock.EnterAsync(site, article.Id, 10m, 8m, new DateTime(2026, 1, 7));

        var row = Assert.Single(await stock.GetStockAsync(site));
        Assert.Equal(4m, row.Quantity);
        Assert.Equal(8m, row.AverageCost);
    }

    [AvaloniaFact]
    public async Task Every_screen_of_the_module_opens_through_the_program_view_registry()
    {
        await SignedIn.MasterAsync();
        var site = await NewSiteAsync("Chantier Vitrine");
        var phase = await Construction.SavePhaseAsync(Guid.Empty, site, "Second œuvre", 1);
        var milestone = await Construction.SaveMilestoneAsync(Guid.Empty, phase.Id, "Hors d'eau", DateTime.Today.AddDays(10));
        // Every screen of the module, each built with the context it requires, so a missing view
        // registration or a failing layout shows up per type.
        object[] viewModels =
        [
            Create<ConstructionTasksViewModel>(site),
            Create<ConstructionSitesViewModel>(),
            Create<SiteJournalViewModel>(site),
            Create<SiteStockViewModel>(),
            Create<TimeSheetViewModel>(),
            Create<SiteWorksViewModel>(new SiteWorksContext(site)),
            Create<SiteActsViewModel>(new SiteActsContext(site)),
            Create<ConstructionProgressWidgetViewModel>(),
            Create<AddEditConstructionSiteViewModel>(),
            Create<AddEditConstructionPhaseViewModel>(new ConstructionPhaseEditorContext(site, null, 2)),
            Create<AddEditConstructionTaskViewModel>(new ConstructionTaskEditorContext(site, phase.Id)),
            Create<PhaseWeightsViewModel>(new PhaseWeightsContext(site)),
            Create<PhasePhotosViewModel>(new PhasePhotosContext(phase.Id, phase.Name)),
            Create<MilestoneInstalmentsViewModel>(new MilestoneInstalmentsContext(Guid.Empty, milestone.Id, milestone.Name)),
            Create<LinkSiteViewModel>(new LinkSiteContext(site.Id, "Chantier Vitrine")),
            Create<AddEditSitePvViewModel>(new SitePvEditorContext(site, null)),
            Create<AddEditReceptionViewModel>(new ReceptionEditorContext(site)),
            Create<StockEntryViewModel>(new StockPanelContext(new SiteOption(site, "Chantier Vitrine"), [new SiteOption(site, "Chantier Vitrine")])),
        ];
        foreach (var viewModel in viewModels)
        {
            // The program's view registry maps the view-model type to a view; the assertion fails
            // if nothing is registered or the view is not a control.
            var view = Assert.IsAssignableFrom<Control>(AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType()));
            view.DataContext = viewModel;
            // A shown window of fixed size gives the view a real layout pass.
            var window = new Window { Content = view, Width = 1200, Height = 800 };
            window.Show();
            // Lazy-loaded pages are measured only after their data has loaded, so the layout
            // checked is the filled one.
            await Until(() => viewModel is not LazyLoadedViewModelBase lazy || lazy.IsLoaded);
            Dispatcher.UIThread.RunJobs();
            // The view-model type name is the failure message, naming the screen whose layout did
            // not complete.
            Assert.True(view.IsMeasureValid, viewModel.GetType().Name);
            // Each window is closed before the next screen is shown.
            window.Close();
        }
    }
}
