/*
 * Exercises the promotions and generic projects modules as a signed-in user in a headless Avalonia
 * session: the menu, the programme list, the programme page and its overview, the apartment and
 * parking tabs, the reserve and confirm dialogs, merging, deletion, the wizard, the local HTTP API
 * and the assistant's stock tool. Each test creates its data through application services resolved
 * from the shared provider, builds view models through CreateInstance so the container fills their
 * services, then drives commands and reads the results back from both the view models and the
 * services. SignedInAsync starts the shell session and waits longer on its first call, which the
 * static _settled records, so background passes over the shared database context end before a test
 * begins. Until pumps the dispatcher until a condition holds or fails the test.
 */
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.ViewModels;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.Views.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;
using CytaVex.Modules.Promotions.Views.ProjectsList;
using CytaVex.Modules.Projects.ViewModels;
using CytaVex.Modules.Projects.Views;
using CytaVex.GenericProjects;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>Jobs of the promotions and generic projects modules, through their view models as the program joins them.</summary>
public class PromotionsJobTests
{
    /// <summary>
    /// Resolved on each read, so every use gets the provider's current instance.
    /// </summary>
    private static IProjectAppService Projects => ApplicationServiceProvider.ResolveService<IProjectAppService>();

    /// <summary>
    /// Drafts are created with IsDraft true and appear in the list's draft tab, not in the running
    /// list.
    /// </summary>
    internal static Task<GetProjectDto> NewProjectAsync(string name, bool isDraft = false) =>
        Projects.CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "12 rue des Lilas", IsDraft = isDraft, Blocs = [],
            CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });

    /// <summary>
    /// Static because xUnit makes a new class instance for each test, so only the first test that
    /// signs in pays the long wait.
    /// </summary>
    private static bool _settled;

    /// <summary>
    /// Signs in once the passes that the start and the first master page run in the background
    /// on the shared database context have had their moment.
    /// </summary>
    private static async Task<CytaVex.Apps.ViewModels.Home.MasterPageViewModel> SignedInAsync()
    {
        // The shell session is started before signing in; the extra 2 seconds are given only on
        // the very first call.
        await ShellSession.StartAsync();
        if (!_settled) await Task.Delay(2000);
        var master = await SignedIn.MasterAsync();
        // Reloads that an earlier test's changes started in the background finish first.
        for (var i = 0; i < (_settled ? 40 : 120); i++)
        {
            // About three seconds of pumping (120 rounds) on the first call, then about one second
            // (40 rounds) for each later test.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        _settled = true;
        return master;
    }

    internal static async Task Until(Func<bool> done)
    {
        // At most 200 rounds of 25 ms, about five seconds, before the final check fails the test.
        for (var i = 0; i < 200 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    [AvaloniaFact]
    public async Task The_modules_put_projects_search_and_generic_projects_in_the_menu()
    {
        var master = await SignedInAsync();
        // A menu item may be null; the null-conditional keeps it as a null entry instead of
        // throwing.
        var pages = master.MenuItems.Select(item => item?.Type).ToList();
        Assert.Contains(typeof(ProjectListViewModel), pages);
        Assert.Contains(typeof(AdvancedProjectSearchViewModel), pages);
        Assert.Contains(typeof(GenericProjectsViewModel), pages);
    }

    // Running and draft programmes, search, sort, open
    [AvaloniaFact]
    public async Task The_programme_list_shows_running_and_draft_projects_searches_sorts_and_opens_one()
    {
        var master = await SignedInAsync();
        var running = await NewProjectAsync("Résidence Les Oliviers");
        await NewProjectAsync("Villa Brouillon", isDraft: true);

        // The list gets the master page, whose router it uses when a project is selected.
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        // The search is set first, and the wait requires both a finished load and the new
        // programme in the results.
        list.SearchText = "Résidence";
        await Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Name == "Résidence Les Oliviers"));
        Assert.Null(list.LoadErrorText);
        Assert.DoesNotContain(list.ProjectsList, p => p.Name == "Villa Brouillon");

        list.SearchText = "Oliviers";
        await Until(() => list.IsLoaded && list.ProjectsList.All(p => p.Name.Contains("Oliviers")));
        Assert.All(list.ProjectsList, p => Assert.Contains("Oliviers", p.Name));

        // The sort works in place at once, so the list is compared with a descending ordering of
        // its own rows.
        list.SortProjects(SortType.NameDescending);
        Assert.Equal(list.ProjectsList.OrderByDescending(p => p.Name).Select(p => p.Id), list.ProjectsList.Select(p => p.Id));

        ((System.Windows.Input.ICommand)list.SelectTabCommand).Execute("1");
        await Until(() => list.DraftProjectsList.Any(p => p.Name == "Villa Brouillon"));

        // Selecting a row navigates, and the router's current view model then becomes the
        // programme page.
        list.SelectedProject = list.ProjectsList.First(p => p.Id == running.Id);
        await Until(() => master.Router.GetCurrentViewModel() is ProjectViewModel);
        var page = (ProjectViewModel)master.Router.GetCurrentViewModel();
        Assert.Equal("Résidence Les Oliviers", page.Title);
        await Until(() => page.IsLoaded);
        // Loaded again as the page's retry does, once the navigation's own work is over.
        for (var i = 0; i < 60; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        // By now the page's navigation work has had about a second and a half, so the reload runs
        // alone and must leave no error.
        await page.ReloadCommand.Execute();
        Assert.Null(page.LoadErrorText);

        // The page itself, built in code, shows the list.
        var window = new Window { Content = new ProjectListPage { DataContext = list } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // The programme page loads its overview (stats, commitment, phases, analytics, reserves, velocity) and the tab shows it
    [AvaloniaFact]
    public async Task The_programme_page_loads_its_overview_and_the_overview_tab_shows_it()
    {
        var master = await SignedInAsync();
        var project = await NewProjectAsync("Les Jardins du Port");
        // The page is built directly with the project and the master, without going through the
        // list.
        var page = (ProjectViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectViewModel), project, master);
        await Until(() => page.IsLoaded);
        Assert.Null(page.LoadErrorText);

        var overview = page.OverviewTabViewModel;
        // No unit, order, phase or reserve yet: nothing to show but the sold-out velocity line.
        Assert.False(overview.HasCommitment || overview.HasPhases || overview.HasSav || overview.HasVelocity);
        // The expected text is looked up in the localizer by key, so the check holds in any
        // language.
        Assert.Equal(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["VelocitySoldOut"], overview.VelocitySellOutText);

        var window = new Window { Content = new CytaVex.Modules.Promotions.Views.Project.Tabs.Overview.OverviewTab { DataContext = overview } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // The overview tab shows the same text in a TextBlock.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == overview.VelocitySellOutText);
        window.Close();
    }

    /// <summary>
    /// Builds a programme with one bloc A and one floor 1, holding each named apartment at size 80
    /// and price 1000, available, with a type and a facade made for this call.
    /// </summary>
    private static async Task<GetProjectDto> NewProjectWithApartmentsAsync(string name, params string[] apartments)
    {
        var type = await ApplicationServiceProvider.ResolveService<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F3 " + name });
        var facade = await ApplicationServiceProvider.ResolveService<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Mer " + name });
        return await Projects.CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "3 quai Nord", Blocs =
            [
                new CytaVex.Projects.Blocs.Dtos.CreateBlocDto
                {
                    Name = "A", Floors =
                    [
                        new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto
                        {
                            Name = "1", Apartments = apartments.Select(a => new CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto
                            {
                                Name = a, Size = 80, Price = 1000, Status = Status.Available,
                                ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id, ApartmentModes = []
                            }).ToList()
                        }
                    ]
                }
            ],
            CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
    }

    // The apartments tab lists the lots; a lot is reserved for a client (not without one or without a guarantee), then its sale is confirmed with a first payment
    [AvaloniaFact]
    public async Task The_apartments_tab_lists_the_lots_a_lot_is_reserved_for_a_client_then_sold_with_a_first_payment()
    {
        await SignedInAsync();
        var project = await NewProjectWithApartmentsAsync("Résidence Azur", "A101", "A102");
        var tab = (CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments.ProjectApartmentTabViewModel)
            ApplicationServiceProvider.CreateInstance(typeof(CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments.ProjectApartmentTabViewModel));
        await tab.LoadData(project.Id);
        // The null-conditional covers the list before the load has filled it.
        await Until(() => tab.FilteredApartmentsList?.Count == 2);
        var lot = tab.FilteredApartmentsList.Single(a => a.Name == "A101");

        var client = await ApplicationServiceProvider.ResolveService<CytaVex.Clients.IClientAppService>()
            .CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Nadia", LastName = "Benali", Phone = "0550000001" });
        var apartments = ApplicationServiceProvider.ResolveService<CytaVex.Projects.Blocs.Floors.Appartments.IApartmentAppService>();
        // The dialog is built from the apartment read back by id, and it creates its own view
        // model as DataContext.
        var dialog = new CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments.ReserveAppartment(await apartments.GetAppartmentByIdAsync(lot.Id));
        dialog.Show();
        var reserve = (CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments.ReserveApartmentViewModel)dialog.DataContext;

        // No client chosen: the dialog stays open and the lot stays available.
        reserve.SaveButtonCommand.Execute(dialog).Subscribe();
        // A fixed wait is used instead of Until, since the expected result is that nothing
        // changes.
        for (var i = 0; i < 40; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        Assert.True(dialog.IsVisible);
        Assert.Equal(Status.Available, (await apartments.GetAppartmentByIdAsync(lot.Id)).Status);

        // A client but no guarantee certificate on the programme: the sale rule blocks it.
        reserve.SelectedClient = new CytaVex.Clients.Dtos.SelectItemDto { Id = client.Id };
        reserve.SaveButtonCommand.Execute(dialog).Subscribe();
        for (var i = 0; i < 40; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        Assert.True(dialog.IsVisible);
        Assert.Equal(Status.Available, (await apartments.GetAppartmentByIdAsync(lot.Id)).Status);

        // Saving a guarantee certificate for the programme lifts the sale rule that blocked the
        // previous attempt.
        await ApplicationServiceProvider.ResolveService<CytaVex.Legal.IFgcmpiService>()
            .SaveCertificateAsync(new CytaVex.Legal.SaveFgcmpiCertificateDto { ProjectId = project.Id, Number = "FG-2026-01" });
        // A co-owner row with no client, then naming the buyer again: refused, the lot stays available.
        await reserve.AddCoBuyerCommand.Execute();
        // First an empty co-owner, then the buyer named a second time; both must be refused.
        foreach (var coBuyer in new CytaVex.Clients.Dtos.SelectItemDto[] { null, new() { Id = client.Id } })
        {
            reserve.CoBuyers[0].Client = coBuyer;
            reserve.SaveButtonCommand.Execute(dialog).Subscribe();
            for (var i = 0; i < 40; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
            Assert.True(dialog.IsVisible);
            Assert.Equal(Status.Available, (await apartments.GetAppartmentByIdAsync(lot.Id)).Status);
        }
        // Removing the co-owner row leaves a valid reservation, so this save closes the dialog and
        // marks the lot reserved for the client.
        await reserve.RemoveCoBuyerCommand.Execute(reserve.CoBuyers[0]);
        reserve.SaveButtonCommand.Execute(dialog).Subscribe();
        await Until(() => !dialog.IsVisible);
        var reserved = await apartments.GetAppartmentByIdAsync(lot.Id);
        Assert.Equal(Status.Reserved, reserved.Status);
        Assert.Equal(client.Id, reserved.ClientId);

        // The confirm dialog is built from the reserved lot as read back.
        var confirmDialog = new CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments.ConfirmAppartment(reserved);
        confirmDialog.Show();
        var confirm = (CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments.ConfirmApartmentViewModel)confirmDialog.DataContext;
        // No amount: refused, the lot stays reserved.
        confirm.SaveButtonCommand.Execute(confirmDialog).Subscribe();
        for (var i = 0; i < 40; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        Assert.True(confirmDialog.IsVisible);

        // The amount 20000 becomes a paid entry in the lot's payment schedule and turns the lot to
        // Sold.
        confirm.TextBoxValue = 20000;
        confirm.SaveButtonCommand.Execute(confirmDialog).Subscribe();
        await Until(() => !confirmDialog.IsVisible);
        var sold = await apartments.GetAppartmentByIdAsync(lot.Id);
        Assert.Equal(Status.Sold, sold.Status);
        var schedule = await ApplicationServiceProvider.ResolveService<CytaVex.Projects.ScheduleAppartments.IScheduleApartmentAppService>()
            .GetScheduleApartmentListByApartmentIdAsync(lot.Id);
        Assert.Contains(schedule, entry => entry.Amount == 20000m && entry.PaymentStatus == PaymentStatus.Paid);
    }

    // Merge: a lot's panel shows it; from the apartments tab a lot is merged with a neighbour of its floor, taking its surface; the neighbour goes
    [AvaloniaFact]
    public async Task A_lot_is_merged_with_its_neighbour_which_is_removed()
    {
        await SignedInAsync();
        var project = await NewProjectWithApartmentsAsync("Les Terrasses", "B101", "B102");
        var apartments = ApplicationServiceProvider.ResolveService<CytaVex.Projects.Blocs.Floors.Appartments.IApartmentAppService>();
        var lots = await apartments.GetClientApartmentsByProjectIdAsync(project.Id);
        var lot = lots.Single(a => a.Name == "B101");
        var neighbour = lots.Single(a => a.Name == "B102");

        // The apartment view model takes the lot row and the programme id.
        var unit = (CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments.ApartmentViewModel)
            ApplicationServiceProvider.CreateInstance(typeof(CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments.ApartmentViewModel), lot, project.Id);
        // Unit links (search, other modules) open apartments through the module's provider.
        Assert.True(ApplicationServiceProvider.ResolveService<CytaVex.Modularity.IEntityUi>().CanOpen("apartment"));
        // The lot's panel, as the program finds it for the view model, shows the lot.
        var panel = (Control)CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(unit.GetType());
        var window = new Window { Content = panel };
        // DataContext is set before the window is shown, so the panel binds to the lot on its
        // first layout.
        panel.DataContext = unit;
        window.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "B101");
        window.Close();

        // Opening the merge panel sets IsOpenMergeApartmentsView and fills MergeApartmentsVm.
        await unit.OpenMergePanelAsync();
        Assert.True(unit.IsOpenMergeApartmentsView);
        var merge = unit.MergeApartmentsVm;
        // With the lot's own floor selected, only its neighbour is offered; the lot itself is not.
        merge.SelectedFloor = merge.CurrentFloor;
        Assert.Equal(["B102"], merge.AvailableApartments.Select(a => a.Name));

        merge.SelectedApartment = merge.AvailableApartments.Single();
        await merge.MergeCommand.Execute();
        Assert.False(unit.IsOpenMergeApartmentsView);
        // The merged lot takes both surfaces, 80 + 80 = 160, and the neighbour is gone from the
        // programme.
        Assert.Equal(160, (await apartments.GetAppartmentByIdAsync(lot.Id)).Size);
        Assert.DoesNotContain(await apartments.GetClientApartmentsByProjectIdAsync(project.Id), a => a.Id == neighbour.Id);
    }

    // The parkings tab lists the programme's parking spaces, and the tab shows them
    [AvaloniaFact]
    public async Task The_parkings_tab_lists_the_programme_parkings()
    {
        await SignedInAsync();
        var project = await NewProjectAsync("Parc Lumière");
        var parkings = ApplicationServiceProvider.ResolveService<CytaVex.Projects.Parkings.IParkingAppService>();
        await parkings.CreateAsync(new CytaVex.Projects.Parkings.Dtos.CreateParkingDto { Name = "P-01", ProjectId = project.Id, TotalPrice = 9000 });
        await parkings.CreateAsync(new CytaVex.Projects.Parkings.Dtos.CreateParkingDto { Name = "P-02", ProjectId = project.Id, TotalPrice = 9000 });

        var tab = (CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings.ProjectParkingTabViewModel)
            ApplicationServiceProvider.CreateInstance(typeof(CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings.ProjectParkingTabViewModel));
        await tab.LoadData(project.Id);
        // The null-conditional covers the list before the load fills it.
        await Until(() => tab.FilteredParkingsList?.Count == 2);
        // Order() sorts the names first, so the tab's own order does not matter.
        Assert.Equal(["P-01", "P-02"], tab.FilteredParkingsList.Select(p => p.Name).Order());

        var window = new Window { Content = new CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings.ProjectParkingTab { DataContext = tab } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // Delete: an empty programme is deleted once confirmed
    [AvaloniaFact]
    public async Task Deleting_a_programme_asks_first_then_removes_it_from_the_list()
    {
        var master = await SignedInAsync();
        var project = await NewProjectAsync("Programme à supprimer");
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "supprimer";
        await Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Id == project.Id));
        var row = Assert.Single(list.ProjectsList, p => p.Id == project.Id);

        // The handler confirms the dialog by running its confirm command and returns the input as
        // output; disposing it at the end of the test removes the registration.
        using var handler = list.ShowDialogDelete.RegisterHandler(async ctx =>
        {
            await ctx.Input.ConfirmCommand.Execute();
            ctx.SetOutput(ctx.Input);
        });
        ((System.Windows.Input.ICommand)list.DeleteProjectCommand).Execute(row);

        // The row leaves the list asynchronously, and the service then returns null for the
        // deleted programme.
        await Until(() => list.ProjectsList.All(p => p.Id != project.Id));
        Assert.Null(await Projects.GetProjectById(project.Id));
    }

    // GET projects on the local API
    [AvaloniaFact]
    public async Task The_local_api_lists_the_projects()
    {
        await SignedInAsync();
        await NewProjectAsync("Programme API");
        using var http = new HttpClient();
        // The port comes from the running shell session; the body must name the programme just
        // created.
        var response = await http.GetAsync($"http://localhost:{ShellSession.ApiPort}/projects");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Programme API", await response.Content.ReadAsStringAsync());
    }

    // The sort popup opens with its list view model and sorts it, closing itself
    [AvaloniaFact]
    public async Task The_sort_popup_shows_in_a_window_and_sorts_the_list()
    {
        var master = await SignedInAsync();
        await NewProjectAsync("A Programme");
        await NewProjectAsync("Z Programme");
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "Programme";
        await Until(() => list.IsLoaded && list.ProjectsList.Count(p => p.Name.EndsWith("Programme")) == 2);

        var sortPopup = new SortProjectPopup { DataContext = list.SortProjectVm };
        // The popup is placed in a panel inside a shown window so that it has a parent to open
        // from.
        var window = new Window { Content = new Panel { Children = { sortPopup } } };
        window.Show();
        sortPopup.IsOpen = true;
        Dispatcher.UIThread.RunJobs();

        // The popup itself is passed so that the command can close it after sorting.
        await list.SortProjectVm.SortByNameDescendingCommand.Execute(sortPopup);
        Assert.False(sortPopup.IsOpen);
        Assert.Equal(list.ProjectsList.OrderByDescending(p => p.Name).Select(p => p.Name), list.ProjectsList.Select(p => p.Name));
        window.Close();
    }

    // The wizard refuses an empty name, then walks its pages; a new bloc takes the next letter
    [AvaloniaFact]
    public async Task The_project_wizard_needs_a_name_then_walks_its_pages_and_names_new_blocs()
    {
        await SignedInAsync();
        var wizard = ApplicationServiceProvider.CreateInstance<AddEditProjectViewModel>();
        // The wait holds until the blocs page view model exists, since the test reads it later.
        await Until(() => wizard.IsLoaded && wizard.BlocsFloorsAndApartmentsPageVm != null);
        var window = new Window { Content = new AddEditProjectView { DataContext = wizard } };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        // An empty name keeps the wizard on the basic page and sets IsShowSaveError.
        wizard.BasicFieldsPageVm!.Name = "";
        await wizard.SaveCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.BasicFieldsPage, wizard.CurrentPage);
        Assert.True(wizard.IsShowSaveError);

        wizard.BasicFieldsPageVm.Name = "Les Jardins";
        // Each valid save moves forward one page: basic fields, then locals and parkings, then
        // blocs, floors and apartments.
        await wizard.SaveCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.LocalAndParkingPage, wizard.CurrentPage);
        await wizard.SaveCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.BlocsFloorsAndApartmentsPage, wizard.CurrentPage);
        Dispatcher.UIThread.RunJobs();

        var blocs = wizard.BlocsFloorsAndApartmentsPageVm!.Blocs;
        // The blocs page starts with one bloc named A, and adding one gives B.
        Assert.Equal("A", Assert.Single(blocs).Name);
        await wizard.BlocsFloorsAndApartmentsPageVm.AddBlocCommand.Execute();
        Assert.Equal(["A", "B"], blocs.Select(b => b.Name));

        // Cancel goes back one page instead of closing the wizard.
        await wizard.CancelCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.LocalAndParkingPage, wizard.CurrentPage);
        window.Close();
    }

    // A generic project needs a name, then shows in the generic projects page
    [AvaloniaFact]
    public async Task A_generic_project_needs_a_name_then_is_listed_on_its_page()
    {
        var master = await SignedInAsync();
        var editor = ApplicationServiceProvider.CreateInstance<AddEditGenericProjectViewModel>(new GenericProjectEditorContext(null));
        editor.Name = "";
        await editor.ConfirmCommand.Execute();
        // With an empty name nothing is saved: Saved stays null and HasError is set.
        Assert.Null(editor.Saved);
        Assert.True(editor.HasError);

        editor.Name = "Rénovation mairie";
        await editor.ConfirmCommand.Execute();
        Assert.NotNull(editor.Saved);

        // The page lists the project once its load ends.
        var list = (GenericProjectsViewModel)ApplicationServiceProvider.CreateInstance(typeof(GenericProjectsViewModel), master);
        await Until(() => list.IsLoaded && list.Projects.Any(p => p.Name == "Rénovation mairie"));

        var window = new Window { Content = new GenericProjectsPage { DataContext = list } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // The assistant's stock tool, as the loaded module offers it, asks which programme, then answers
    [AvaloniaFact]
    public async Task The_assistant_stock_tool_asks_which_programme_then_gives_its_stock()
    {
        await SignedInAsync();
        await NewProjectAsync("Domaine des Cèdres");
        // Single requires exactly one ProjectsModule among the modules the bootstrapper loaded.
        var module = CytaVex.Apps.Startup.AppBootstrapper.Modules.Modules.OfType<ProjectsModule>().Single();
        var stock = module.GetAiTools().Single(tool => tool.Name == "stock_biens");

        // With no arguments the tool answers with a question in Precision instead of rows.
        var vague = await stock.ExecuteAsync(new Dictionary<string, string>());
        Assert.StartsWith("Quel programme ?", vague.Precision);

        // A lowercase part of the name is enough to find the programme, after which Precision is
        // null.
        var answer = await stock.ExecuteAsync(new Dictionary<string, string> { ["programme"] = "cèdres" });
        Assert.Null(answer.Precision);
        // The programme has no lots, so the total is 0.
        Assert.Contains("total : 0", answer.Rows);
        Assert.Equal("stock du programme Domaine des Cèdres", answer.Scope);
    }
}
