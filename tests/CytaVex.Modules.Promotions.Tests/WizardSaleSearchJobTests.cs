/*
 * Drives the promotions module's views and view models in a headless Avalonia session against the
 * real application services. ProgrammeAsync seeds a signed-in master session with a programme of
 * one bloc, one floor and the given lots. Each test then opens a view model, often inside a shown
 * Window, changes it as a user would, and checks both the visual tree and what the services
 * return. Loading and bindings run as dispatcher jobs, so the tests pump
 * Dispatcher.UIThread.RunJobs after each change or wait through Until before reading results. Each
 * programme has its own name, so a search by text finds only that test's data.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Crm;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Clients;
using CytaVex.Modules.Promotions.Views;
using CytaVex.Modules.Promotions.Views.AddEditProject;
using CytaVex.Modules.Promotions.Views.AddEditProject.Pages;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Clients;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.ScheduleAppartments;
using CytaVex.Sales;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>
/// The wizard's locals/parkings and blocs pages, a confirmed sale, a programme's
/// clients tab and the advanced search by area and price.
/// </summary>
public class WizardSaleSearchJobTests
{
    /// <summary>
    /// Every service call in this class goes through ApplicationServiceProvider.ResolveService,
    /// after a test has signed in.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.ResolveService<T>();

    /// <summary>
    /// Polls the condition up to 200 times, pumping the UI dispatcher and waiting 25 ms each round,
    /// so a test waits at most about five seconds. The closing assertion fails the test if the
    /// condition never held, rather than letting it read half-loaded state.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        Assert.True(done());
    }

    /// <summary>A programme with a guarantee certificate and a client; its lots are (name, m², price per m², status), those not available held by the client.</summary>
    private static async Task<(GetProjectDto Project, Guid Client, List<GetApartmentDto> Lots)> ProgrammeAsync(string name, params (string Lot, double Size, decimal Price, Status Status)[] lots)
    {
        // Sign-in comes first so the type, facade, client and project below are all created in the
        // master's session. The type and facade names carry the programme name so each programme
        // gets its own records.
        await SignedIn.MasterAsync();
        var type = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F4 " + name });
        var facade = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Ouest " + name });
        var client = await Service<CytaVex.Clients.IClientAppService>()
            .CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Samia", LastName = "Rahmani " + name, Phone = "0552000000" });
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "9 boulevard " + name, CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "A", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto
            {
                // Each lot becomes an apartment of bloc A, floor 1. A lot with any status but
                // Available is given the client as holder, so Reserved and Sold lots always have a
                // client and Available ones never do. For example, 80 m² at 1500 gives the 120 000
                // lot used in the clients-tab test.
                Name = "1", Apartments = lots.Select(l => new CreateApartmentDto
                {
                    Name = l.Lot, Size = l.Size, Price = l.Price, Status = l.Status, ClientId = l.Status == Status.Available ? null : client.Id,
                    ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id, ApartmentModes = []
                }).ToList()
            }] }]
        });
        // Every programme built here gets a guarantee certificate numbered after the programme's
        // name.
        await Service<CytaVex.Legal.IFgcmpiService>().SaveCertificateAsync(new CytaVex.Legal.SaveFgcmpiCertificateDto { ProjectId = project.Id, Number = "FG-" + name });
        // The lots are read back through the apartment service so callers get their stored ids.
        // The client id is returned so tests can match holders, commissions and schedules against
        // it.
        return (project, client.Id, await Service<IApartmentAppService>().GetClientApartmentsByProjectIdAsync(project.Id));
    }

    // The wizard's second page lists the locals and sizes the parkings, its third page shows the blocs, and their buttons add to them
    [AvaloniaFact]
    public async Task The_wizards_locals_parkings_and_blocs_pages_show_and_add_to_their_lists()
    {
        await SignedIn.MasterAsync();
        var wizard = ApplicationServiceProvider.CreateInstance<AddEditProjectViewModel>();
        // The wizard loads asynchronously, so its pages are read only once IsLoaded is true and
        // the blocs page model exists.
        await Until(() => wizard.IsLoaded && wizard.BlocsFloorsAndApartmentsPageVm != null);
        var window = new Window { Content = new AddEditProjectView { DataContext = wizard } };
        window.Show();
        // The page is switched on the view model, then jobs are pumped so the view builds the
        // locals-and-parkings page before its controls are searched.
        wizard.CurrentPage = AddEditProjectViewPage.LocalAndParkingPage;
        Dispatcher.UIThread.RunJobs();

        // Takes the page's first button whose type is exactly Button and which has a command. The
        // exact type check leaves out Button subclasses.
        static Button AddButton(Control page) => page.GetVisualDescendants().OfType<Button>().First(b => b.GetType() == typeof(Button) && b.Command != null);
        var localsPage = window.GetVisualDescendants().OfType<AddEditProjectLocalAndParkingView>().Single();
        var locals = wizard.LocalAndParkingPageVm!;
        var localTabs = localsPage.GetVisualDescendants().OfType<ScrollableTabControl>().Single();
        // Same checks for the same instance, not equal contents: the tab control must be bound to
        // the view model's own collection so additions show without rebinding.
        Assert.Same(locals.Locals, localTabs.ItemsSource);
        AddButton(localsPage).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // One local exists at the start, so one press of add yields the names "1" and "2".
        Assert.Equal(["1", "2"], locals.Locals.Select(l => l.Name));
        // The tab control moves to the new local, at index 1.
        Assert.Equal(1, localTabs.SelectedIndex);
        // The page's only NumericUpDown sets the parking count, and a value of 3 must produce
        // three parking entries.
        localsPage.GetVisualDescendants().OfType<NumericUpDown>().Single().Value = 3;
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(3, locals.Parkings.Count);
        // ContainerFromIndex(2) is non-null only once the ItemsControl has realized a third item,
        // which shows that the view, not only the model, holds all three.
        Assert.NotNull(localsPage.GetVisualDescendants().OfType<ItemsControl>().Single(i => i.ItemsSource == locals.Parkings).ContainerFromIndex(2));

        wizard.CurrentPage = AddEditProjectViewPage.BlocsFloorsAndApartmentsPage;
        Dispatcher.UIThread.RunJobs();
        var blocsPage = window.GetVisualDescendants().OfType<AddEditProjectBlocsFloorsAndApartmentsView>().Single();
        // The first ScrollableTabControl found on the blocs page is the one expected to carry the
        // blocs.
        var blocTabs = blocsPage.GetVisualDescendants().OfType<ScrollableTabControl>().First();
        Assert.Same(wizard.BlocsFloorsAndApartmentsPageVm!.Blocs, blocTabs.ItemsSource);
        AddButton(blocsPage).Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // Bloc A exists first, so the added bloc is B, and it becomes the selected tab at index 1.
        Assert.Equal(["A", "B"], wizard.BlocsFloorsAndApartmentsPageVm.Blocs.Select(b => b.Name));
        Assert.Equal(1, blocTabs.SelectedIndex);
        window.Close();
    }

    // Confirming the sale of a reserved lot logs the sale on its timeline, counts in the sales pace and provisions the seller's commission
    [AvaloniaFact]
    public async Task A_confirmed_sale_is_logged_counted_in_the_sales_pace_and_provisions_a_commission()
    {
        // One Reserved lot of 80 m² at 1500, held by the client, is the sale to confirm.
        var (project, client, lots) = await ProgrammeAsync("Les Palmiers", ("P1", 80, 1500, Status.Reserved));
        var lot = lots.Single();
        // The dialog is built from the lot as re-read by id from the service, not from the list
        // entry.
        var dialog = new ConfirmAppartment(await Service<IApartmentAppService>().GetAppartmentByIdAsync(lot.Id));
        dialog.Show();
        var confirm = (ConfirmApartmentViewModel)dialog.DataContext!;
        confirm.TextBoxValue = 40004;
        // The save command is reactive, and Subscribe is what starts it. It is passed the dialog,
        // and Until then waits for the dialog to hide as the sign that saving has ended.
        confirm.SaveButtonCommand.Execute(dialog).Subscribe();
        await Until(() => !dialog.IsVisible);

        Assert.Equal(Status.Sold, (await Service<IApartmentAppService>().GetAppartmentByIdAsync(lot.Id)).Status);
        var timeline = await Service<IPartyInteractionAppService>().GetSubjectTimelineAsync(ActivitySubjectType.Apartment, lot.Id);
        // SaleEvent is the subject under which the confirmed sale must appear on the apartment's
        // timeline.
        Assert.Contains(timeline, e => e.Subject == SalesVelocityService.SaleEvent);
        // The programme has only this one lot, so exactly one dated sale is expected in its sales
        // pace.
        Assert.Equal(1, (await Service<ISalesVelocityService>().GetAsync(project.Id)).DatedSales);
        var commissions = await Service<ICommissionAppService>().GetPagedAsync(new PagedCommissionRequestDto { MaxResultCount = 1000 });
        // The commission for this lot must name the buyer. The page size of 1000 stops commissions
        // from other tests pushing it off the first page.
        Assert.Equal(client, commissions.Items.Single(c => c.PropertyId == lot.Id).ClientId);
    }

    // A buyer who paid 40 004 of a 120 000 lot shows as such on the programme's clients tab
    [AvaloniaFact]
    public async Task The_clients_tab_shows_what_a_buyer_paid_and_has_left_to_pay()
    {
        // A Sold lot of 80 m² at 1500 gives a total price of 120 000.
        var (project, client, lots) = await ProgrammeAsync("Les Orangers", ("O1", 80, 1500, Status.Sold));
        var lot = lots.Single();
        // One paid instalment of 40 004, which is 33.34 % of 120 000, leaves 120 000 − 40 004 = 79
        // 996 to pay.
        await Service<IScheduleApartmentAppService>().CreateOrUpdateScheduleAppartmentAsync(new CytaVex.Projects.ScheduleAppartments.Dtos.ScheduleApartmentDto
        {
            IsCreate = true, IsLatestSchedule = true, AppartmentId = lot.Id, ClientId = client, Amount = 40004, Percentage = 33.34,
            PaymentStatus = PaymentStatus.Paid, PaymentDate = DateTime.Today
        }, project.Id);

        // The tab is created through the provider so its services are injected. LoadData is
        // awaited before the view binds, so the texts read below are already filled.
        var tab = (ProjectClientTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectClientTabViewModel));
        await tab.LoadData(project.Id);
        var window = new Window { Content = new ProjectClientTab { DataContext = tab } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // Gathers every TextBlock's text, so the two amounts are found wherever the tab shows
        // them.
        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        var culture = LanguageLocalizer.Instance.Culture;
        // Amounts are formatted with two decimals in the program's current culture, so the check
        // holds whatever the group and decimal separators are.
        Assert.Contains(40004m.ToString("N2", culture), texts);
        Assert.Contains(79996m.ToString("N2", culture), texts);
        window.Close();
    }

    // The search page's area and price per m² fields find the one lot of the programme within them
    [AvaloniaFact]
    public async Task The_advanced_search_by_area_and_price_finds_the_lot_within_them()
    {
        // Two lots are created. F1, at 65 m² and 1500, lies inside both ranges set below; F2, at
        // 90 m² and 2000, is outside both, so exactly one result is expected.
        await ProgrammeAsync("Les Figuiers", ("F1", 65, 1500, Status.Available), ("F2", 90, 2000, Status.Available));
        // The result of MasterAsync is passed to the view model alongside its injected services.
        var search = (AdvancedProjectSearchViewModel)ApplicationServiceProvider.CreateInstance(typeof(AdvancedProjectSearchViewModel), await SignedIn.MasterAsync());
        await Until(() => search.IsLoaded);
        var window = new Window { Content = new AdvancedProjectSearch { DataContext = search } };
        window.Show();
        // Only this test's programme contains "Figuiers", so the wait is for a single match.
        search.SearchProjectText = "Figuiers";
        await Until(() => search.SearchedProjects?.Count == 1);
        // The single match is selected before the area and price bounds are set.
        await search.SearchedProjects.Single().SelectCommand.Execute();

        // Area, then price per m², each from and to.
        var bounds = window.GetVisualDescendants().OfType<NumericUpDown>().ToList();
        // An area of 60 to 70 keeps 65 and drops 90, and a price of 1000 to 1800 keeps 1500 and
        // drops 2000.
        bounds[0].Value = 60; bounds[1].Value = 70; bounds[2].Value = 1000; bounds[3].Value = 1800;
        // The Search button is found by its localized caption, so the lookup follows the program's
        // language.
        window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == LanguageLocalizer.Instance["Search"]).Command!.Execute(null);
        await Until(() => search.SearchResults.Count > 0);
        Assert.Equal("F1", Assert.Single(search.SearchResults).EntityName);
        // Results reach the view model before the visual tree updates, so jobs are pumped before
        // checking that "F1" is drawn.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "F1");
        window.Close();
    }

    // The search page's Clear and Search, pressed as the page opens, before its filter lists have loaded
    [AvaloniaFact]
    public async Task The_search_pages_clear_and_search_work_before_its_filter_lists_have_loaded()
    {
        var search = (AdvancedProjectSearchViewModel)ApplicationServiceProvider.CreateInstance(typeof(AdvancedProjectSearchViewModel), await SignedIn.MasterAsync());
        // This is checked right after creation, before any pumping, so the commands below run
        // while the filter lists are still loading.
        Assert.False(search.IsLoaded);
        // Both commands must complete on the not-yet-loaded lists, and the wait after them shows
        // that loading still finishes.
        await search.ClearCommand.Execute();
        await search.SearchCommand.Execute();
        await Until(() => search.IsLoaded);
    }
}
