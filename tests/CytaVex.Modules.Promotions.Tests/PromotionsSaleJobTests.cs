/*
 * Covers the promotions module's sale follow-up: payment schedules, sale transfer and
 * cancellation, reservation options, site analytics, advanced search, option expiry, statistics
 * refresh and payment notifications. SoldLotAsync builds each test's programme: one floor with lot
 * A1 sold to a new client, A2 free and, when asked, A3 reserved, plus the guarantee certificate
 * the sale rules require. Dialog tests run inside WithMainWindowAsync, which makes a shown window
 * the desktop lifetime's main window so lot dialogs are owned by it, and DialogAsync finds them
 * there. Commands that open dialogs are started with Subscribe, not awaited, so the test can
 * answer the dialog.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Modularity;
using CytaVex.Modules.Promotions.Services;
using CytaVex.Modules.Promotions.ViewModels;
using CytaVex.Modules.Promotions.ViewModels.Project.Others;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.ScheduleAppartments;
using Microsoft.Extensions.DependencyInjection;
using static CytaVex.Apps.Tests.PrintedDocument;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>Sale follow-up and search jobs of the promotions module.</summary>
public class PromotionsSaleJobTests
{
    /// <summary>
    /// Static and shared by the tests of the class: only the first SoldLotAsync runs the long wait
    /// for start-up work.
    /// </summary>
    private static bool _settled;

    private static T Service<T>() => ApplicationServiceProvider.ResolveService<T>();

    /// <summary>
    /// At most 200 rounds of dispatcher jobs and 25 ms pauses, then one last check that fails the
    /// test if done is still false.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    /// <summary>A programme whose lot A1 (80 m² at 1 000) is sold to a client and A2 is still free
    /// (and, when asked, A3 is reserved for the client).</summary>
    private static async Task<(GetProjectDto Project, Guid Client, Guid Sold, Guid Free)> SoldLotAsync(string name, bool withReserved = false)
    {
        // The master page is not kept; the call is made for the sign-in.
        await SignedIn.MasterAsync();
        // The passes that the start and the first master page run in the background finish first.
        for (var i = 0; i < (_settled ? 0 : 120); i++)
        {
            // 120 rounds of 25 ms, about 3 s, on the first call; none afterwards.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        _settled = true;
        // The type, facade and client are new for each fixture and named after the programme; the
        // client's last name carries the programme name, which the notification test later
        // matches.
        var type = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F3 " + name });
        var facade = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Sud " + name });
        var client = await Service<IClientAppService>()
            .CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Karim", LastName = "Haddad " + name, Phone = "0551000000" });
        // Every lot is 80 in size at a price of 1000, which the tests treat as a total of 80 ×
        // 1000 = 80000: the search result's TotalPrice, the analytics revenue, and the four 20000
        // instalments of 25 % each.
        CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto Lot(string lot, Guid? buyer, Status status) => new()
        {
            Name = lot, Size = 80, Price = 1000, Status = status, ClientId = buyer,
            ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id, ApartmentModes = []
        };
        // A3 is spread into the floor's lots only when withReserved is set; otherwise an empty
        // array adds nothing.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "5 avenue du Port", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "A", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto { Name = "1", Apartments = [Lot("A1", client.Id, Status.Sold), Lot("A2", null, Status.Available), .. withReserved ? [Lot("A3", client.Id, Status.Reserved)] : Array.Empty<CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto>()] }] }]
        });
        // The sale rules want the programme's guarantee certificate.
        await Service<CytaVex.Legal.IFgcmpiService>().SaveCertificateAsync(new CytaVex.Legal.SaveFgcmpiCertificateDto { ProjectId = project.Id, Number = "FG-" + name });
        // The lots are read back to learn their ids; Single relies on the names being distinct
        // within this programme.
        var lots = await Service<IApartmentAppService>().GetClientApartmentsByProjectIdAsync(project.Id);
        // A3's id is not returned and is looked up by name where needed.
        return (project, client.Id, lots.Single(l => l.Name == "A1").Id, lots.Single(l => l.Name == "A2").Id);
    }

    /// <summary>
    /// The program's main window as the desktop start sets it: the dialogs of a lot are owned by
    /// it. The headless application refuses a lifetime once started, so its field is set.
    /// </summary>
    internal static async Task WithMainWindowAsync(Func<Window, Task> run)
    {
        // Avalonia.Application's private _applicationLifetime field, read and written by
        // reflection; if the field is not found, GetField returns null and GetValue below throws.
        var lifetime = typeof(Avalonia.Application).GetField("_applicationLifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        var app = Avalonia.Application.Current!;
        // The current lifetime is kept so the finally block can put it back.
        var before = lifetime.GetValue(app);
        // The main window is shown before it becomes the lifetime's MainWindow.
        var main = new Window { DataContext = new MessageBoxViewModel(null, "CytaVex") };
        main.Show();
        lifetime.SetValue(app, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        try
        {
            await run(main);
        }
        finally
        {
            // Runs even when the body throws: the lifetime is restored first, then dialogs still
            // owned are closed from a copied list, since closing changes OwnedWindows, and the
            // main window last.
            lifetime.SetValue(app, before);
            foreach (var owned in main.OwnedWindows.ToList()) owned.Close();
            main.Close();
        }
    }

    /// <summary>
    /// Waits until main owns a visible window of type T, then returns the last such window in
    /// OwnedWindows.
    /// </summary>
    internal static async Task<T> DialogAsync<T>(Window main) where T : Window
    {
        await Until(() => main.OwnedWindows.OfType<T>().Any(w => w.IsVisible));
        return main.OwnedWindows.OfType<T>().Last(w => w.IsVisible);
    }

    /// <summary>
    /// Reads the lot fresh from the service and builds its view model with the programme id.
    /// </summary>
    private static async Task<ApartmentViewModel> UnitAsync(Guid lot, Guid projectId) =>
        (ApartmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(ApartmentViewModel),
            await Service<IApartmentAppService>().GetAppartmentByIdAsync(lot), projectId);

    // From the lot, a schedule is generated for the rest of the price, refused while it goes
    // past the price, saved, then an instalment is confirmed as paid into the cash register
    [AvaloniaFact]
    public async Task A_lots_schedule_is_generated_refused_past_the_price_saved_and_an_instalment_confirmed()
    {
        var (project, client, sold, _) = await SoldLotAsync("Les Mimosas");
        await WithMainWindowAsync(async main =>
        {
            var unit = await UnitAsync(sold, project.Id);
            // Started, not awaited; the schedule dialog it opens is found through the main window.
            unit.ScheduleCommand.Execute().Subscribe();
            var dialog = await DialogAsync<ScheduleAppartment>(main);
            var schedule = (ScheduleApartmentViewModel)dialog.DataContext!;
            await Until(() => schedule.ListItems != null);
            // A sold lot with no saved entries opens an empty schedule.
            Assert.Empty(schedule.ListItems);

            // No monthly instalment and no down payment: the generator refuses and adds nothing.
            schedule.GeneratorMonths = 0;
            // The refusal shows a message box owned by main; closing it lets the command end
            // before the list is checked.
            schedule.GenerateScheduleCommand.Execute().Subscribe();
            (await DialogAsync<MessageBox>(main)).Close();
            Assert.Empty(schedule.ListItems);

            // Worked through: the down payment is 25 % of 80000 = 20000, and the remaining 60000
            // over 3 months gives 20000 each, so four rows of 20000, each 25 % of the price.
            schedule.GeneratorDownPercent = 25;
            schedule.GeneratorMonths = 3;
            await schedule.GenerateScheduleCommand.Execute();
            Assert.Equal([20000m, 20000m, 20000m, 20000m], schedule.ListItems.Select(r => r.Amount));

            // Past the price: nothing is saved and the dialog stays open.
            schedule.ListItems.Last().Percentage = 40;
            // With the last row at 40 the rows total 25 + 25 + 25 + 40 = 115 %, past the price, so
            // the save shows a message and stores nothing.
            schedule.SavePaymentsCommand.Execute(dialog).Subscribe();
            (await DialogAsync<MessageBox>(main)).Close();
            Assert.True(dialog.IsVisible);
            var schedules = Service<IScheduleApartmentAppService>();
            Assert.Empty(await schedules.GetScheduleApartmentListByApartmentIdAsync(sold));

            // Back at 25 the rows make exactly 100 %.
            schedule.ListItems.Last().Percentage = 25;
            schedule.SavePaymentsCommand.Execute(dialog).Subscribe();
            // A valid save closes the schedule dialog.
            await Until(() => !dialog.IsVisible);
            var saved = await schedules.GetScheduleApartmentListByApartmentIdAsync(sold);
            Assert.Equal(4, saved.Count);
            // Saved instalments start as waiting.
            Assert.All(saved, s => Assert.Equal(PaymentStatus.Waiting, s.PaymentStatus));

            // Reopened, the first instalment is confirmed: it is paid through a cash entry.
            unit.ScheduleCommand.Execute().Subscribe();
            // Reopening builds a new dialog and view model, which load the four saved rows.
            dialog = await DialogAsync<ScheduleAppartment>(main);
            schedule = (ScheduleApartmentViewModel)dialog.DataContext!;
            await Until(() => schedule.ListItems?.Count == 4);
            var first = schedule.ListItems.First();
            Assert.Equal(20000m, first.Amount);
            // Confirming a row asks through a ConfirmationBox; its save button confirms the
            // payment.
            schedule.ConfirmDialogCommand.Execute(first).Subscribe();
            var confirm = await DialogAsync<ConfirmationBox>(main);
            ((ConfirmationBoxViewModel)confirm.DataContext!).SaveButtonCommand.Execute(confirm).Subscribe();
            // The row's paid flag and button text update in place once the payment is recorded.
            await Until(() => first.IsPaid && first.ButtonContent == "Paid");
            // Exactly one entry becomes paid: the first, for 20000, in the client's name.
            var paid = Assert.Single(await schedules.GetScheduleApartmentListByApartmentIdAsync(sold), s => s.PaymentStatus == PaymentStatus.Paid);
            Assert.Equal(20000m, paid.Amount);
            Assert.Equal(client, paid.ClientId);
            // The cash entry belongs to the lot's programme, so its treasury and statistics count it.
            Assert.Equal(project.Id, (await Service<CytaVex.Cashiers.ICashierAppService>().GetAsync(paid.CashierId!.Value)).ProjectId);
            dialog.Close();
        });
    }

    // Transfer: a sold lot's sale (buyer and payments) moves to a free lot once one is chosen
    [AvaloniaFact]
    public async Task A_sold_lots_sale_moves_to_a_free_lot_once_one_is_chosen()
    {
        var (_, client, sold, free) = await SoldLotAsync("Les Acacias");
        // The transfer starts from the sold lot A1, given by id and name.
        var transfer = (LotTransferViewModel)ApplicationServiceProvider.CreateInstance(typeof(LotTransferViewModel), new LotTransferContext(sold, "A1"));
        // Targets load in the background; the free lot A2 must be among them.
        await Until(() => transfer.Targets.Any(t => t.Id == free));

        // The panel, as the program finds it for the view model, lists the free lot (its own programme's first).
        var panel = (Control)CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(typeof(LotTransferViewModel));
        // The panel found for the view model must show the free lot's name as listed in Targets.
        panel.DataContext = transfer;
        var window = new Window { Content = panel };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == transfer.Targets.Single(target => target.Id == free).Name);
        window.Close();

        // Confirming with no target chosen only sets a message.
        await transfer.ConfirmCommand.Execute();
        Assert.True(transfer.HasMessage);
        Assert.False(transfer.IsDone);

        transfer.SelectedTarget = transfer.Targets.First(t => t.Id == free);
        await transfer.ConfirmCommand.Execute();
        // The message is passed as the failure text, so a refused transfer reports why.
        Assert.True(transfer.IsDone, transfer.Message);
        var target = await Service<IApartmentAppService>().GetAppartmentByIdAsync(free);
        // The buyer and the sold status move to A2.
        Assert.Equal(client, target.ClientId);
        Assert.Equal(Status.Sold, target.Status);
    }

    // Cancelling a sale asks first; confirmed, the lot is cancelled and loses its buyer, and
    // a cancelled instalment leaves the schedule
    [AvaloniaFact]
    public async Task Cancelling_a_sale_asks_first_then_frees_the_lot_and_a_cancelled_instalment_leaves_the_schedule()
    {
        var (project, _, sold, _) = await SoldLotAsync("Les Lauriers");
        await WithMainWindowAsync(async main =>
        {
            var schedules = Service<IScheduleApartmentAppService>();
            // One waiting instalment of 10 % is stored directly for the sold lot, so the schedule
            // opens with a single row.
            await schedules.CreateOrUpdateScheduleAppartmentAsync(new CytaVex.Projects.ScheduleAppartments.Dtos.ScheduleApartmentDto
            {
                IsCreate = true, AppartmentId = sold, Percentage = 10, PaymentStatus = PaymentStatus.Waiting, IsLatestSchedule = true
            }, project.Id);
            var unit = await UnitAsync(sold, project.Id);

            unit.ScheduleCommand.Execute().Subscribe();
            var dialog = await DialogAsync<ScheduleAppartment>(main);
            var schedule = (ScheduleApartmentViewModel)dialog.DataContext!;
            await Until(() => schedule.ListItems?.Count == 1);
            // The row's cancel popup is a CancelAppartment dialog; its save button confirms, and
            // the row leaves both the open list and the stored schedule.
            schedule.OpenCancelPopupCommand.Execute(schedule.ListItems.Single()).Subscribe();
            var cancelRow = await DialogAsync<CancelAppartment>(main);
            ((CancelApartmentViewModel)cancelRow.DataContext!).SaveButtonCommand.Execute(cancelRow).Subscribe();
            await Until(() => schedule.ListItems.Count == 0);
            Assert.Empty(await schedules.GetScheduleApartmentListByApartmentIdAsync(sold));
            dialog.Close();

            // Answering no keeps the sale.
            var apartments = Service<IApartmentAppService>();
            // The lot's own cancel command asks through the same dialog type; its cancel button
            // answers no.
            unit.CancelCommand.Execute().Subscribe();
            var ask = await DialogAsync<CancelAppartment>(main);
            ((CancelApartmentViewModel)ask.DataContext!).CancelButtonCommand.Execute(ask).Subscribe();
            await Until(() => !ask.IsVisible);
            // The sale stands after the refusal.
            Assert.Equal(Status.Sold, (await apartments.GetAppartmentByIdAsync(sold)).Status);

            // Asked again, and this time confirmed.
            unit.CancelCommand.Execute().Subscribe();
            ask = await DialogAsync<CancelAppartment>(main);
            ((CancelApartmentViewModel)ask.DataContext!).SaveButtonCommand.Execute(ask).Subscribe();
            await Until(() => !ask.IsVisible);
            var cancelled = await apartments.GetAppartmentByIdAsync(sold);
            // The cancelled lot takes Status.Annule and loses its client.
            Assert.Equal(Status.Annule, cancelled.Status);
            Assert.Null(cancelled.ClientId);
            // The view model's status follows later, so it is polled.
            await Until(() => unit.Status == Status.Annule);
        });
    }

    // Option: an option is cancelled only when the unit has one, and keeping its deposit needs a reason
    [AvaloniaFact]
    public async Task Keeping_an_options_deposit_needs_a_reason()
    {
        var (_, client, _, free) = await SoldLotAsync("Les Cyprès");
        var options = Service<IReservationOptionService>();
        // Cancelling on a lot with no option throws AppException with the message
        // ReservationOptionNotFound.
        var none = await Assert.ThrowsAsync<AppException>(() => options.CancelAsync("apartment", free, false, "Désistement"));
        Assert.Equal("ReservationOptionNotFound", none.Message);

        // An option of 80000 on the free lot for the fixture's client.
        await options.OpenAsync("apartment", free, client, 80000);
        // With the third argument true, the deposit is withheld, and a whitespace-only reason
        // counts as none.
        var noReason = await Assert.ThrowsAsync<AppException>(() => options.CancelAsync("apartment", free, true, " "));
        Assert.Equal("ReservationWithholdNeedsReason", noReason.Message);
        // The refused cancel leaves the option active.
        Assert.Equal(ReservationOptionStatus.Active, (await options.GetForUnitAsync("apartment", free))!.Status);
    }

    // The site analytics add the programme's costs and sales into a margin, and print them
    [AvaloniaFact]
    public async Task The_site_analytics_give_costs_sales_and_margin_and_print_them()
    {
        var (project, _, _, _) = await SoldLotAsync("Les Oliviers du Parc");
        // A cash out of 30000 booked on the programme becomes its cost.
        await Service<CytaVex.Cashiers.ICashierAppService>().CreateAsync(new CytaVex.Cashiers.Dtos.CreateCashierDto
        {
            ProjectId = project.Id, TransactionType = CytaVex.Cashiers.TransactionType.Out, Amount = 30000, Comment = "Livraison béton", Date = DateTime.Today
        });
        // The analytics take the programme through the carrier reference that
        // PromotionCarrierProvider.Ref makes from its id.
        var analytics = (SiteAnalyticsViewModel)ApplicationServiceProvider.CreateInstance(typeof(SiteAnalyticsViewModel),
            new ProjectAnalyticsContext(PromotionCarrierProvider.Ref(project.Id)));
        await Until(() => analytics.IsLoaded);
        // Worked through: cost 30000 from the cash out, revenue 80000 from A1 sold at 80 × 1000
        // with A2 unsold, margin 80000 − 30000 = 50000; each is compared through Money.Format so
        // formatting stays out of the test.
        Assert.Equal(CytaVex.Apps.MVVM.Services.Data.Money.Format(30000m), analytics.CostText);
        Assert.Equal(CytaVex.Apps.MVVM.Services.Data.Money.Format(80000m), analytics.RevenueText);
        Assert.Equal(CytaVex.Apps.MVVM.Services.Data.Money.Format(50000m), analytics.MarginText);
        Assert.True(analytics.HasChartData);

        // The cost row holding the whole cost is labelled with the localizer's
        // AnalyticsNatureImputed text.
        Assert.Equal(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AnalyticsNatureImputed"],
            analytics.Costs.Single(c => c.TotalText == analytics.CostText).Label);
        // PrintedAsync, imported from PrintedDocument, runs the print command and returns the
        // printed text, which must contain the expected label.
        var printed = await PrintedAsync(() => analytics.PrintCommand.Execute().ToTask());
        Assert.Contains("Dépenses imputées", printed);
    }

    // The search page finds the units of a type and status in the chosen programme
    [AvaloniaFact]
    public async Task The_advanced_search_finds_the_sold_apartments_of_a_programme()
    {
        var (project, _, _, _) = await SoldLotAsync("Les Tamaris");
        // A master page is needed as the search page's constructor argument.
        var master = await SignedIn.MasterAsync();
        var search = (AdvancedProjectSearchViewModel)ApplicationServiceProvider.CreateInstance(typeof(AdvancedProjectSearchViewModel), master);
        await Until(() => search.IsLoaded);
        search.SearchProjectText = "Tamaris";
        // The search text must narrow the searched programmes to exactly this one.
        await Until(() => search.SearchedProjects?.Count == 1);

        // Programme, entity type and status are each picked through their own SelectCommand before
        // the search runs.
        await search.SearchedProjects.Single().SelectCommand.Execute();
        await search.ProjectEntityTypes.Single(t => t.EntityType == ProjectEntityType.Apartment).SelectCommand.Execute();
        await search.Statuses.Single(s => s.Status == Status.Sold).SelectCommand.Execute();
        await search.SearchCommand.Execute();

        // Only A1 matches: A2 is free, not sold.
        var found = Assert.Single(search.SearchResults);
        Assert.Equal("A1", found.EntityName);
        Assert.Equal(project.Id, found.ProjectId);
        // 80 × 1000 = 80000.
        Assert.Equal(80000m, found.TotalPrice);

        // The page, as the program finds it for the menu's view model, shows the unit found.
        var view = (Control)CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(typeof(AdvancedProjectSearchViewModel));
        // The view registered for the search view model, given the same instance, must list A1.
        view.DataContext = search;
        var window = new Window { Content = view };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "A1");
        window.Close();

        // The project list's search tab shows the same form, on a search view model of its own.
        var list = (CytaVex.Modules.Promotions.ViewModels.ProjectsList.ProjectListViewModel)
            ApplicationServiceProvider.CreateInstance(typeof(CytaVex.Modules.Promotions.ViewModels.ProjectsList.ProjectListViewModel), master);
        window = new Window { Content = new CytaVex.Modules.Promotions.Views.ProjectsList.ProjectListPage { DataContext = list } };
        window.Show();
        ((System.Windows.Input.ICommand)list.SelectTabCommand).Execute("2");
        // Tab key 2, passed through ICommand as a string, brings up the search tab after one
        // dispatcher pass.
        Dispatcher.UIThread.RunJobs();
        var tab = window.GetVisualDescendants().OfType<CytaVex.Modules.Promotions.Views.ProjectsList.AdvancedProjectSearchTab>().Single();
        // Same, not merely equal: the tab is bound to the list's own search view model instance.
        Assert.Same(list.AdvancedProjectSearchVm, tab.DataContext);
        Assert.Contains(tab.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["Search"]);
        window.Close();
    }

    // A due option is expired and frees its lot, a data change refreshes the programme's
    // statistics, and today's announced payment rings the bell
    [AvaloniaFact]
    public async Task Due_options_expire_statistics_refresh_and_todays_announced_payment_rings_the_bell()
    {
        // withReserved adds A3, reserved for the same client.
        var (project, client, sold, _) = await SoldLotAsync("Les Glycines", withReserved: true);
        var apartments = Service<IApartmentAppService>();
        var reserved = (await apartments.GetClientApartmentsByProjectIdAsync(project.Id)).Single(a => a.Name == "A3").Id;
        var options = Service<IReservationOptionService>();
        // An option of 80000 opens on A3.
        await options.OpenAsync("apartment", reserved, client, 80000);
        var policy = await options.GetPolicyAsync();
        // The policy's OptionDays sets when an option falls due, and a date one day past that
        // expires it; the count may include other due options, so at least one is required.
        Assert.True(await options.ExpireDueAsync(DateTime.Today.AddDays(policy.OptionDays + 1)) >= 1);
        Assert.Equal(ReservationOptionStatus.Expired, (await options.GetForUnitAsync("apartment", reserved))!.Status);
        // Expiry frees the lot: available again, with no client.
        var freed = await apartments.GetAppartmentByIdAsync(reserved);
        Assert.Equal(Status.Available, freed.Status);
        Assert.Null(freed.ClientId);

        // Publishing the event is expected to lead to refreshed statistics; the loop below polls
        // for them instead of assuming a delay.
        Service<IModuleEventBus>().Publish(new StatisticsChangedEvent(project.Id, client));
        // Read each time through a service of its own, as a page opened later would.
        Task<ProjectStatsDto> Stats() => ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().GetProjectStatsAsync(project.Id);
        // Up to 200 reads 25 ms apart; a null result keeps the loop going.
        for (var i = 0; i < 200 && (await Stats())?.SoldApartmentCount != 1; i++)
            await Task.Delay(25);
        var refreshed = await Stats();
        // A1 is sold; A2 and the freed A3 are available.
        Assert.Equal(1, refreshed.SoldApartmentCount);
        Assert.Equal(2, refreshed.AvailableApartmentCount);

        // A pending instalment of 8000, 10 % of 80000, announced for today.
        await Service<IScheduleApartmentAppService>().CreateOrUpdateScheduleAppartmentAsync(new CytaVex.Projects.ScheduleAppartments.Dtos.ScheduleApartmentDto
        {
            IsCreate = true, AppartmentId = sold, ClientId = client, Percentage = 10, PaymentStatus = PaymentStatus.Pending,
            PendingAmount = 8000, PendingPaymentDate = DateTime.Today, IsLatestSchedule = true
        }, project.Id);
        // All shell notification providers come from the dependency injection container; the
        // schedule one is picked by type.
        var bell = ApplicationServiceProvider.Provider.GetServices<IShellNotificationProvider>().OfType<ScheduleNotificationService>().Single();
        var rings = await bell.GetNotificationsAsync();
        // The notification title names the client, whose last name ends with this programme's
        // name.
        Assert.Contains(rings, n => n.Title.Contains("Haddad Les Glycines"));
    }
}
