/*
 * Drives the programme page, the programme list and the add/edit wizard through their view models
 * and headless views, using the real application services, then checks the stored project. Each
 * test signs in with SignedIn.MasterAsync and creates a project through the service. It then
 * builds the page or list with ApplicationServiceProvider.CreateInstance and waits for IsLoaded
 * before acting. WizardOpenedByAsync catches wizards through the SlidingContentService open event,
 * shows each in its own window and closes the sliding panel before returning, so one test can open
 * several wizards in turn. Deletes pass through a confirmation dialog found on the main window and
 * are confirmed there.
 */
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
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;
using CytaVex.Modules.Promotions.Views.AddEditProject;
using CytaVex.Modules.Promotions.Views.Project;
using CytaVex.Modules.Promotions.Views.ProjectsList;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>The programme page's header edits and deletes; the list's edit wizard holds the structure; a refused delete tells why.</summary>
public class ProjectHeaderAndEditWizardTests
{
    /// <summary>
    /// This is resolved on every access rather than cached, so each call uses whatever the provider
    /// holds at that moment, after the test's sign-in.
    /// </summary>
    private static IProjectAppService Projects => ApplicationServiceProvider.ResolveService<IProjectAppService>();

    /// <summary>Runs <paramref name="open"/> and returns the wizard it shows, at once in its view as the side panel shows it, loaded; the panel is closed again.</summary>
    private static async Task<AddEditProjectViewModel> WizardOpenedByAsync(Action open)
    {
        // The handler sets these only when the open event fires. If the event never fires, shown
        // stays null, the wait condition never holds and panel stays null.
        object shown = null;
        Window panel = null;
        // The assignment inside the initializer stores the event's ContentVm in shown and also
        // makes it the view's DataContext. Showing the window lets the view's bindings run as they
        // would in the side panel.
        EventHandler<SlidingContent> seen = (_, content) => (panel = new Window { Content = new AddEditProjectView { DataContext = shown = content.ContentVm } }).Show();
        // The handler is subscribed before open runs so that an event raised while the command
        // executes is seen.
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            open();
            // The wizard counts as ready only once it is loaded and its blocs page exists; the
            // tests then read this page and its sibling pages directly.
            await PromotionsJobTests.Until(() => shown is AddEditProjectViewModel { IsLoaded: true, BlocsFloorsAndApartmentsPageVm: not null });
            return (AddEditProjectViewModel)shown;
        }
        finally
        {
            // Unsubscribing in finally means a failed wait does not leave the handler building
            // windows for later opens on the shared Instance.
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
            // Closing the sliding content lets the next open in the same test start with no panel
            // showing.
            SlidingContentService.Instance.CloseSlidingContent<object>(null);
            // panel is null when the event never fired, hence the null-conditional call.
            panel?.Close();
        }
    }

    // The page header's pencil opens the wizard on the programme, its ⋮ → Supprimer deletes it once confirmed and shows the list
    [AvaloniaFact]
    public async Task The_page_headers_pencil_opens_the_wizard_and_its_delete_removes_the_programme()
    {
        var master = await SignedIn.MasterAsync();
        var project = await PromotionsJobTests.NewProjectAsync("Les Terrasses du Lac");
        // CreateInstance passes the project and the signed-in master to the view model's
        // constructor.
        var page = (ProjectViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectViewModel), project, master);
        await PromotionsJobTests.Until(() => page.IsLoaded);
        var view = new ProjectPage { DataContext = page };
        await PromotionsSaleJobTests.WithMainWindowAsync(async main =>
        {
            main.Content = view;
            // Running the queued UI jobs applies layout and bindings before the visual tree is
            // searched below.
            Dispatcher.UIThread.RunJobs();
            // The header shows the programme's date, and no empty chip for what the page does not hold.
            Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.IsEffectivelyVisible && t.Text == DateTime.Today.ToString("dd MMMM yyyy", LanguageLocalizer.Instance.Culture));
            // A visible Border whose child is an empty TextBlock with the Meta class would be an
            // empty chip, so none may be present.
            Assert.DoesNotContain(view.GetVisualDescendants().OfType<Border>(), b => b.IsEffectivelyVisible && b.Child is TextBlock { Text: null or "" } t && t.Classes.Contains("Meta"));
            // Single requires exactly one HeaderAction button in the header; a second one would
            // make the test throw.
            var edit = view.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("HeaderAction"));
            // The wizard opened by the pencil must carry this programme's id, showing that it
            // opened in edit mode on this programme rather than on a new one.
            Assert.Equal(project.Id, (await WizardOpenedByAsync(() => edit.Command!.Execute(null))).ProjectDto.Id);

            // The overflow's Actions must be a Panel whose only ToolbarAction is the delete; the
            // cast or Single fails otherwise.
            var delete = ((Panel)view.GetVisualDescendants().OfType<ToolbarOverflow>().Single().Actions).Children.OfType<ToolbarAction>().Single();
            delete.Command!.Execute(null);
            // The delete waits on the confirmation window; confirming through its view model lets
            // the delete proceed.
            await ((ConfirmationViewModel)(await PromotionsSaleJobTests.DialogAsync<ConfirmationWindow>(main)).DataContext!).ConfirmCommand.Execute();
            // Returning to the list is taken as the sign that the delete finished.
            await PromotionsJobTests.Until(() => master.Router.GetCurrentViewModel() is ProjectListViewModel);
        });
        // This is checked after the main window wrapper has returned; a null result means the
        // programme was removed from storage.
        Assert.Null(await Projects.GetProjectById(project.Id));
    }

    // A programme with a sold local is not deleted, and the page and the list say why
    [AvaloniaFact]
    public async Task A_refused_delete_shows_its_reason_on_the_page_and_the_list()
    {
        var master = await SignedIn.MasterAsync();
        // The premise is created as Sold, which is the state that must block the delete.
        var project = await Projects.CreateAsync(new CreateProjectDto
        {
            Name = "Les Jardins Vendus", Address = "2 rue des Jardins", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Premises = [new CytaVex.Projects.Premises.Dtos.CreatePremiseDto { Name = "L1", Size = 70, Status = Status.Sold }]
        });
        var page = (ProjectViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectViewModel), project, master);
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        // The search narrows the list so that the new row appears, and the wait below includes
        // that row.
        list.SearchText = "Jardins Vendus";
        await PromotionsJobTests.Until(() => page.IsLoaded && list.IsLoaded && list.ProjectsList.Any(p => p.Id == project.Id));
        await PromotionsSaleJobTests.WithMainWindowAsync(async main =>
        {
            // This helper is shared by the page and the list: it shows the view, runs the delete,
            // confirms, then waits for the reason inside that view's banner.
            async Task RefusedAsync(Control view, Action delete)
            {
                main.Content = view;
                Dispatcher.UIThread.RunJobs();
                delete();
                await ((ConfirmationViewModel)(await PromotionsSaleJobTests.DialogAsync<ConfirmationWindow>(main)).DataContext!).ConfirmCommand.Execute();
                // Each view must hold exactly one SaveErrorBanner, and the text is compared with
                // the localized message, not with a literal.
                await PromotionsJobTests.Until(() => view.GetVisualDescendants().OfType<SaveErrorBanner>().Single().GetVisualDescendants().OfType<TextBlock>()
                    .Any(t => t.IsEffectivelyVisible && t.Text == LanguageLocalizer.Instance["YouCannotDeleteThisProjectBecauseOfLocal"]));
            }
            // A ReactiveCommand's Execute only runs once its observable is subscribed, hence the
            // Subscribe.
            await RefusedAsync(new ProjectPage { DataContext = page }, () => page.DeleteProjectCommand.Execute().Subscribe());
            // The ICommand cast lets the row itself be passed as the command parameter.
            await RefusedAsync(new ProjectListPage { DataContext = list },
                () => ((System.Windows.Input.ICommand)list.DeleteProjectCommand).Execute(list.ProjectsList.Single(p => p.Id == project.Id)));
        });
        // The project must still exist after both refused attempts.
        Assert.NotNull(await Projects.GetProjectById(project.Id));
    }

    // The wizard opened from a row's ⋮ → Modifier shows the saved blocs, locals, parkings and city; the new programme's wizard keeps its default country
    [AvaloniaFact]
    public async Task The_list_rows_edit_wizard_shows_the_saved_blocs_locals_and_parkings()
    {
        var master = await SignedIn.MasterAsync();
        // One saved premise, parking and bloc, plus a city and country, give every wizard page
        // something to show back.
        var project = await Projects.CreateAsync(new CreateProjectDto
        {
            Name = "Résidence Les Tilleuls", Address = "6 rue des Tilleuls", City = "Alger", Country = "Algérie", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Premises = [new CytaVex.Projects.Premises.Dtos.CreatePremiseDto { Name = "L1", Size = 70 }],
            Parkings = [new CytaVex.Projects.Parkings.Dtos.CreateParkingDto { Name = "P1" }],
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "C", Floors = [] }]
        });
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "Tilleuls";
        await PromotionsJobTests.Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Id == project.Id));

        // A new programme's wizard is opened first and must start on the atlas default country,
        // not on a country left over from elsewhere.
        Assert.Equal(CytaVex.Geography.Atlas.DefaultCountry.NameFr, (await WizardOpenedByAsync(() => list.AddProjectCommand.Execute(null))).BasicFieldsPageVm!.Country);
        var wizard = await WizardOpenedByAsync(() => ((System.Windows.Input.ICommand)list.EditProjectCommand).Execute(list.ProjectsList.Single(p => p.Id == project.Id)));
        // The local, parking and bloc names must match what was saved, one each.
        Assert.Equal(["L1"], wizard.LocalAndParkingPageVm!.Locals.Select(l => l.Name));
        Assert.Equal(["P1"], wizard.LocalAndParkingPageVm.Parkings.Select(p => p.Name));
        Assert.Equal(["C"], wizard.BlocsFloorsAndApartmentsPageVm!.Blocs.Select(b => b.Name));
        // City and country are compared as a pair so that both come back from the saved project.
        Assert.Equal(("Alger", "Algérie"), (wizard.BasicFieldsPageVm!.City, wizard.BasicFieldsPageVm.Country));
    }

    // A lot keeps a mode that was deleted in the settings since; the wizard still opens on the programme, without that mode
    [AvaloniaFact]
    public async Task The_edit_wizard_opens_on_a_programme_whose_lot_has_a_mode_deleted_since()
    {
        var master = await SignedIn.MasterAsync();
        // The lot needs an existing type and facade; the names carry the programme's word so they
        // stay distinct from other tests' data.
        var type = await ApplicationServiceProvider.ResolveService<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F3 Oliviers" });
        var facade = await ApplicationServiceProvider.ResolveService<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Est Oliviers" });
        var modes = ApplicationServiceProvider.ResolveService<CytaVex.Projects.Blocs.Floors.Appartments.Modes.IModeAppService>();
        var mode = await modes.CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos.CreateModeDto { Name = "Vente sur plan" });
        var project = await Projects.CreateAsync(new CreateProjectDto
        {
            Name = "Résidence Les Oliviers", Address = "4 rue des Oliviers", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "O", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto
            {
                Name = "1", Apartments = [new CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto
                {
                    Name = "O101", Size = 80, Price = 1500, Status = Status.Available, ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id,
                    ApartmentModes = [new ApartmentMode { ModeId = mode.Id }]
                }]
            }] }]
        });
        // Deleting the mode after the project exists leaves the lot pointing to a mode that is
        // gone.
        await modes.DeleteAsync(mode.Id);
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "Oliviers";
        await PromotionsJobTests.Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Id == project.Id));

        var wizard = await WizardOpenedByAsync(() => ((System.Windows.Input.ICommand)list.EditProjectCommand).Execute(list.ProjectsList.Single(p => p.Id == project.Id)));
        // Single at each level checks that the one bloc, floor and lot are all loaded.
        var lot = wizard.BlocsFloorsAndApartmentsPageVm!.Blocs.Single().Floors.Single().Apartments.Single();
        Assert.Equal("O101", lot.Name);
        // The removed mode must not appear among the selected modes.
        Assert.DoesNotContain(lot.Modes, m => m.IsSelected);
    }

    // Lowering the parking count in the wizard keeps a sold parking, and the count comes back to it
    [AvaloniaFact]
    public async Task Lowering_the_parking_count_keeps_a_sold_parking()
    {
        var master = await SignedIn.MasterAsync();
        var project = await Projects.CreateAsync(new CreateProjectDto
        {
            Name = "Résidence Les Mimosas", Address = "9 rue des Mimosas", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Parkings = [new CytaVex.Projects.Parkings.Dtos.CreateParkingDto { Name = "P1", Status = Status.Sold }]
        });
        var list = (ProjectListViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectListViewModel), master);
        list.SearchText = "Mimosas";
        await PromotionsJobTests.Until(() => list.IsLoaded && list.ProjectsList.Any(p => p.Id == project.Id));

        var page = (await WizardOpenedByAsync(() => ((System.Windows.Input.ICommand)list.EditProjectCommand).Execute(list.ProjectsList.Single(p => p.Id == project.Id)))).LocalAndParkingPageVm!;
        // The wizard starts with the one saved parking.
        Assert.Equal(1, page.ParkingsCount);
        // Asking for zero parkings would drop P1 if sold parkings were not kept.
        page.ParkingsCount = 0;
        Assert.Equal(["P1"], page.Parkings.Select(p => p.Name));
        // The count is set back to the number of parkings actually kept, here 1.
        Assert.Equal(1, page.ParkingsCount);
    }
}
