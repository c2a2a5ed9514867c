using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.Tests;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;
using CytaVex.Modules.Promotions.Views.Project;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>Issue 53: the programme page's header edits and deletes (PR01); the list's edit wizard holds the structure (PR02).</summary>
public class ProjectHeaderAndEditWizardTests
{
    private static IProjectAppService Projects => ApplicationServiceProvider.ResolveService<IProjectAppService>();

    /// <summary>Runs <paramref name="open"/> and returns the wizard it shows in the side panel, loaded; the panel is closed again.</summary>
    private static async Task<AddEditProjectViewModel> WizardOpenedByAsync(Action open)
    {
        object shown = null;
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            open();
            await PromotionsJobTests.Until(() => shown is AddEditProjectViewModel { IsLoaded: true, BlocsFloorsAndApartmentsPageVm: not null });
            return (AddEditProjectViewModel)shown;
        }
        finally
        {
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
            SlidingContentService.Instance.CloseSlidingContent<object>(null);
        }
    }

    // PR01: the page header's pencil opens the wizard on the programme, its ⋮ → Supprimer deletes it once confirmed and shows the list
    [AvaloniaFact]
    public async Task The_page_headers_pencil_opens_the_wizard_and_its_delete_removes_the_programme()
    {
        var master = await SignedIn.MasterAsync();
        var project = await Projects.CreateAsync(new CreateProjectDto
        {
            Name = "Les Terrasses du Lac", Address = "4 rue du Lac", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
        var page = (ProjectViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectViewModel), project, master);
        await PromotionsJobTests.Until(() => page.IsLoaded);
        var view = new ProjectPage { DataContext = page };
        await PromotionsSaleJobTests.WithMainWindowAsync(async main =>
        {
            main.Content = view;
            Dispatcher.UIThread.RunJobs();
            var edit = view.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("HeaderAction"));
            Assert.Equal(project.Id, (await WizardOpenedByAsync(() => edit.Command!.Execute(null))).ProjectDto.Id);

            var delete = ((Panel)view.GetVisualDescendants().OfType<ToolbarOverflow>().Single().Actions).Children.OfType<ToolbarAction>().Single();
            delete.Command!.Execute(null);
            await ((ConfirmationViewModel)(await PromotionsSaleJobTests.DialogAsync<ConfirmationWindow>(main)).DataContext!).ConfirmCommand.Execute();
            await PromotionsJobTests.Until(() => master.Router.GetCurrentViewModel() is ProjectListViewModel);
        });
        Assert.Null(await Projects.GetProjectById(project.Id));
    }

    // PR02: the wizard opened from a row's ⋮ → Modifier shows the saved blocs, locals and parkings
    [AvaloniaFact]
    public async Task The_list_rows_edit_wizard_shows_the_saved_blocs_locals_and_parkings()
    {
        var master = await SignedIn.MasterAsync();
        var project = await Projects.CreateAsync(new CreateProjectDto
        {
            Name = "Résidence Les Tilleuls", Address = "6 rue des Tilleuls", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Premises = [new CytaVex.Projects.Premises.Dtos.CreatePremiseDto { Name = "L1", Size = 70 }],
            Parkings = [new CytaVex.Projects.Parkings.Dtos.CreateParkingDto { Name = "P1" }],
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "C", Floors = [] }]
        });
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "Tilleuls";
        await PromotionsJobTests.Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Id == project.Id));

        var wizard = await WizardOpenedByAsync(() => ((System.Windows.Input.ICommand)list.EditProjectCommand).Execute(list.ProjectsList.Single(p => p.Id == project.Id)));
        Assert.Equal(["L1"], wizard.LocalAndParkingPageVm!.Locals.Select(l => l.Name));
        Assert.Equal(["P1"], wizard.LocalAndParkingPageVm.Parkings.Select(p => p.Name));
        Assert.Equal(["C"], wizard.BlocsFloorsAndApartmentsPageVm!.Blocs.Select(b => b.Name));
    }
}
