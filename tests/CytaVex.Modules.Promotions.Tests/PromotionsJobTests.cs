using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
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
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>Jobs of the promotions and generic projects modules (jobs.md §3–§4), through their view models as the program joins them.</summary>
public class PromotionsJobTests
{
    private static IProjectAppService Projects => ApplicationServiceProvider.ResolveService<IProjectAppService>();

    private static Task<GetProjectDto> NewProjectAsync(string name, bool isDraft = false) =>
        Projects.CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "12 rue des Lilas", IsDraft = isDraft, Blocs = [],
            CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });

    private static bool _settled;

    /// <summary>
    /// Signs in once the passes that the start and the first master page run in the background
    /// on the shared database context have had their moment.
    /// </summary>
    private static async Task<CytaVex.Apps.ViewModels.Home.MasterPageViewModel> SignedInAsync()
    {
        await ShellSession.StartAsync();
        if (!_settled) await Task.Delay(2000);
        var master = await SignedIn.MasterAsync();
        // Reloads that an earlier test's changes started in the background finish first.
        for (var i = 0; i < (_settled ? 40 : 120); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        _settled = true;
        return master;
    }

    private static async Task Until(Func<bool> done)
    {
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
        var pages = master.MenuItems.Select(item => item?.Type).ToList();
        Assert.Contains(typeof(ProjectListViewModel), pages);
        Assert.Contains(typeof(AdvancedProjectSearchViewModel), pages);
        Assert.Contains(typeof(GenericProjectsViewModel), pages);
    }

    // PR01: running and draft programmes, search, sort, open
    [AvaloniaFact]
    public async Task The_programme_list_shows_running_and_draft_projects_searches_sorts_and_opens_one()
    {
        var master = await SignedInAsync();
        var running = await NewProjectAsync("Résidence Les Oliviers");
        await NewProjectAsync("Villa Brouillon", isDraft: true);

        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "Résidence";
        await Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Name == "Résidence Les Oliviers"));
        Assert.Null(list.LoadErrorText);
        Assert.DoesNotContain(list.ProjectsList, p => p.Name == "Villa Brouillon");

        list.SearchText = "Oliviers";
        await Until(() => list.IsLoaded && list.ProjectsList.All(p => p.Name.Contains("Oliviers")));
        Assert.All(list.ProjectsList, p => Assert.Contains("Oliviers", p.Name));

        list.SortProjects(SortType.NameDescending);
        Assert.Equal(list.ProjectsList.OrderByDescending(p => p.Name).Select(p => p.Id), list.ProjectsList.Select(p => p.Id));

        ((System.Windows.Input.ICommand)list.SelectTabCommand).Execute("1");
        await Until(() => list.DraftProjectsList.Any(p => p.Name == "Villa Brouillon"));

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
        await page.ReloadCommand.Execute();
        Assert.Null(page.LoadErrorText);

        // The page itself, built in code, shows the list.
        var window = new Window { Content = new ProjectListPage { DataContext = list } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // PR01 delete: an empty programme is deleted once confirmed
    [AvaloniaFact]
    public async Task Deleting_a_programme_asks_first_then_removes_it_from_the_list()
    {
        var master = await SignedInAsync();
        var project = await NewProjectAsync("Programme à supprimer");
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "supprimer";
        await Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Id == project.Id));
        var row = Assert.Single(list.ProjectsList, p => p.Id == project.Id);

        using var handler = list.ShowDialogDelete.RegisterHandler(async ctx =>
        {
            await ctx.Input.ConfirmCommand.Execute();
            ctx.SetOutput(ctx.Input);
        });
        ((System.Windows.Input.ICommand)list.DeleteProjectCommand).Execute(row);

        await Until(() => list.ProjectsList.All(p => p.Id != project.Id));
        Assert.Null(await Projects.GetProjectById(project.Id));
    }

    // PR14: GET projects on the local API
    [AvaloniaFact]
    public async Task The_local_api_lists_the_projects()
    {
        await SignedInAsync();
        await NewProjectAsync("Programme API");
        using var http = new HttpClient();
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
        var window = new Window { Content = new Panel { Children = { sortPopup } } };
        window.Show();
        sortPopup.IsOpen = true;
        Dispatcher.UIThread.RunJobs();

        await list.SortProjectVm.SortByNameDescendingCommand.Execute(sortPopup);
        Assert.False(sortPopup.IsOpen);
        Assert.Equal(list.ProjectsList.OrderByDescending(p => p.Name).Select(p => p.Name), list.ProjectsList.Select(p => p.Name));
        window.Close();
    }

    // PR02: the wizard refuses an empty name, then walks its pages; a new bloc takes the next letter
    [AvaloniaFact]
    public async Task The_project_wizard_needs_a_name_then_walks_its_pages_and_names_new_blocs()
    {
        await SignedInAsync();
        var wizard = ApplicationServiceProvider.CreateInstance<AddEditProjectViewModel>();
        await Until(() => wizard.IsLoaded && wizard.BlocsFloorsAndApartmentsPageVm != null);
        var window = new Window { Content = new AddEditProjectView { DataContext = wizard } };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        wizard.BasicFieldsPageVm!.Name = "";
        await wizard.SaveCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.BasicFieldsPage, wizard.CurrentPage);
        Assert.True(wizard.IsShowSaveError);

        wizard.BasicFieldsPageVm.Name = "Les Jardins";
        await wizard.SaveCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.LocalAndParkingPage, wizard.CurrentPage);
        await wizard.SaveCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.BlocsFloorsAndApartmentsPage, wizard.CurrentPage);
        Dispatcher.UIThread.RunJobs();

        var blocs = wizard.BlocsFloorsAndApartmentsPageVm!.Blocs;
        Assert.Equal("A", Assert.Single(blocs).Name);
        await wizard.BlocsFloorsAndApartmentsPageVm.AddBlocCommand.Execute();
        Assert.Equal(["A", "B"], blocs.Select(b => b.Name));

        await wizard.CancelCommand.Execute();
        Assert.Equal(AddEditProjectViewPage.LocalAndParkingPage, wizard.CurrentPage);
        window.Close();
    }
}
