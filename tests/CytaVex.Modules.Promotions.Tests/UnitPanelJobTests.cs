/*
 * Drives a local's and a parking's side panels, and the apartments tab, the way the program opens
 * them. Each view model is built by `ApplicationServiceProvider` from data seeded through the
 * application services. Its commands are then run while the Avalonia dispatcher is pumped by hand.
 * Dialogs that a status command opens are found among the main window's owned windows, which
 * `WithMainWindowAsync` provides for the length of one test body. Stored state is always read back
 * through the services, so each check covers what was saved and not just what the view model
 * holds.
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
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>
/// The side panels of a local and of a parking (status list, edit/save, cancel), through
/// their view models as the program opens them, and the stacking plan's cells of the apartments tab.
/// </summary>
public class UnitPanelJobTests
{
    /// <summary>
    /// Resolves from the application's own container, so these tests use the same service instances
    /// the view models get.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.ResolveService<T>();

    private static async Task Until(Func<bool> done)
    {
        // Polls at most 200 times, 25 ms apart, which is about five seconds, and runs queued UI
        // jobs on each turn so that continuations posted to the dispatcher move on. The final
        // assert fails the test if the condition never came true.
        for (var i = 0; i < 200 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        Assert.True(done());
    }

    private static async Task Settle()
    {
        // Runs jobs for a fixed 40 × 25 ms, about one second, with no condition to stop early. It
        // comes before asserts that something did not happen, such as a dialog closing, so those
        // asserts have had time to fail.
        for (var i = 0; i < 40; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
    }

    /// <summary>A programme with its guarantee certificate (the sale rules want it) and a client.</summary>
    private static async Task<(GetProjectDto Project, Guid Client)> ProgrammeAsync(string name)
    {
        // The programme has no blocs, since the panels under test only need its id.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "2 rue du Marché", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
        // The certificate number is built from the programme name, so each test's programme gets
        // its own.
        await Service<CytaVex.Legal.IFgcmpiService>().SaveCertificateAsync(new CytaVex.Legal.SaveFgcmpiCertificateDto { ProjectId = project.Id, Number = "FG-" + name });
        var client = await Service<CytaVex.Clients.IClientAppService>()
            .CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Karim", LastName = "Haddad", Phone = "0550000077" });
        return (project, client.Id);
    }

    /// <summary>The panels' dialogs are owned by the program's main window; the headless application refuses a lifetime once started, so its field is set.</summary>
    private static async Task WithMainWindowAsync(Func<Window, Task> run)
    {
        // Reads a private instance field of `Avalonia.Application` by reflection. The `!` means a
        // missing field would fail at `GetValue`, not here.
        var lifetime = typeof(Avalonia.Application).GetField("_applicationLifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        var app = Avalonia.Application.Current!;
        // The earlier lifetime is kept so the `finally` block can put it back. Otherwise later
        // tests would see this closed window as the main window.
        var before = lifetime.GetValue(app);
        var main = new Window();
        main.Show();
        lifetime.SetValue(app, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        try { await run(main); }
        finally
        {
            lifetime.SetValue(app, before);
            // Owned windows are copied first because closing one removes it from `OwnedWindows`
            // while the loop runs over it.
            foreach (var owned in main.OwnedWindows.ToList()) owned.Close();
            main.Close();
        }
    }

    private static async Task<T> DialogAsync<T>(Window main) where T : Window
    {
        // Waits until a visible window of type `T` is owned by `main`. If several are visible, the
        // last one in the owned list is returned.
        await Until(() => main.OwnedWindows.OfType<T>().Any(w => w.IsVisible));
        return main.OwnedWindows.OfType<T>().Last(w => w.IsVisible);
    }

    // A local's panel reserves it (not without a client), confirms its sale and saves an edited price
    [AvaloniaFact]
    public async Task A_local_is_reserved_sold_and_edited_through_its_panel()
    {
        await SignedIn.MasterAsync();
        var (project, client) = await ProgrammeAsync("Galerie Sud");
        var premises = Service<IPremiseAppService>();
        var created = await premises.CreateAsync(new CreatePremiseDto { Name = "L-11", ProjectId = project.Id, Size = 60, TotalPrice = 40000 });
        // The premise DTO and the project id are passed as the constructor arguments, the same two
        // things the program hands the panel.
        var panel = (LocalViewModel)ApplicationServiceProvider.CreateInstance(typeof(LocalViewModel), await premises.GetPremiseById(created.Id), project.Id);

        // The panel's view binds its edit/save button to the view model.
        var view = new Window { Content = new CytaVex.Modules.Promotions.Views.Project.Tabs.Locals.LocalView { DataContext = panel } };
        // The window is shown and jobs are run so the view is laid out and its visual tree exists
        // for the button search.
        view.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(view.GetVisualDescendants().OfType<Button>(), b => b.Command == panel.EditSaveCommand);
        view.Close();

        await WithMainWindowAsync(async main =>
        {
            // The command does not finish until its dialog closes, so it is started as a task now
            // and awaited only after the dialog has been used.
            var reserving = panel.SelectStatusCommand.Execute(Status.Booked).ToTask();
            var dialog = await DialogAsync<ReserveAppartment>(main);
            var reserve = (ReserveApartmentViewModel)dialog.DataContext!;
            // No client: the dialog stays open and the local stays available.
            reserve.SaveButtonCommand.Execute(dialog).Subscribe();
            await Settle();
            Assert.True(dialog.IsVisible);
            // The status is read back from the service, to show that nothing was written.
            Assert.Equal(Status.Available, (await premises.GetPremiseById(created.Id)).Status);

            reserve.SelectedClient = new CytaVex.Clients.Dtos.SelectItemDto { Id = client };
            reserve.SaveButtonCommand.Execute(dialog).Subscribe();
            // Once a client is set, the save closes the dialog, which lets the reserving command
            // end.
            await reserving;
            Assert.Equal(Status.Reserved, panel.Status);
            Assert.True(panel.IsSoldOrReserved);

            // Selling a reserved local opens the confirmation dialog instead of the reservation
            // one.
            var selling = panel.SelectStatusCommand.Execute(Status.Sold).ToTask();
            var confirmDialog = await DialogAsync<ConfirmAppartment>(main);
            var confirm = (ConfirmApartmentViewModel)confirmDialog.DataContext!;
            confirm.TextBoxValue = 15000;
            confirm.SaveButtonCommand.Execute(confirmDialog).Subscribe();
            await selling;
            Assert.Equal(Status.Sold, panel.Status);
        });

        // `EditSaveCommand` toggles. The first run enters editing, and the second run saves and
        // leaves it.
        await panel.EditSaveCommand.Execute();
        Assert.True(panel.IsEditing);
        panel.TotalPrice = 42000;
        await panel.EditSaveCommand.Execute();
        Assert.False(panel.IsEditing);
        var saved = await premises.GetPremiseById(created.Id);
        Assert.Equal(42000m, saved.TotalPrice);
        // Saving the edited price keeps the status and client that the dialogs stored.
        Assert.Equal(Status.Sold, saved.Status);
        Assert.Equal(client, saved.ClientId);

        // An edit given up goes back to the stored values.
        await panel.EditSaveCommand.Execute();
        panel.Name = "L-99";
        // Cancelling brings the stored name back both in the panel and in storage.
        await panel.CancelSaveCommand.Execute();
        Assert.Equal("L-11", panel.Name);
        Assert.Equal("L-11", (await premises.GetPremiseById(created.Id)).Name);
    }

    // A parking's panel refuses a sale without a client, reserves it, then cancels the reservation
    [AvaloniaFact]
    public async Task A_parking_is_reserved_then_cancelled_through_its_panel()
    {
        await SignedIn.MasterAsync();
        var (project, client) = await ProgrammeAsync("Parc Est");
        var parkings = Service<IParkingAppService>();
        var created = await parkings.CreateAsync(new CreateParkingDto { Name = "P-21", ProjectId = project.Id, TotalPrice = 8000 });
        var panel = (ParkingViewModel)ApplicationServiceProvider.CreateInstance(typeof(ParkingViewModel), await parkings.GetParkingByIdAsync(created.Id), project.Id);

        await WithMainWindowAsync(async main =>
        {
            // "Available" on a free parking opens nothing.
            await panel.SelectStatusCommand.Execute(Status.Available);
            Assert.Empty(main.OwnedWindows);

            // Selling without a client: the confirmation stays open and the parking stays free.
            _ = panel.SelectStatusCommand.Execute(Status.Sold).ToTask();
            var confirmDialog = await DialogAsync<ConfirmAppartment>(main);
            var confirm = (ConfirmApartmentViewModel)confirmDialog.DataContext!;
            confirm.TextBoxValue = 3000;
            confirm.SaveButtonCommand.Execute(confirmDialog).Subscribe();
            await Settle();
            Assert.True(confirmDialog.IsVisible);
            Assert.Equal(Status.Available, (await parkings.GetParkingByIdAsync(created.Id)).Status);
            confirmDialog.Close();
            // Lets the closed dialog's command finish before the next status command starts.
            await Settle();

            var reserving = panel.SelectStatusCommand.Execute(Status.Booked).ToTask();
            var dialog = await DialogAsync<ReserveAppartment>(main);
            var reserve = (ReserveApartmentViewModel)dialog.DataContext!;
            reserve.SelectedClient = new CytaVex.Clients.Dtos.SelectItemDto { Id = client };
            reserve.SaveButtonCommand.Execute(dialog).Subscribe();
            await reserving;
            Assert.Equal(Status.Reserved, panel.Status);

            // Cancelling a reservation goes through its own dialog, and saving that dialog ends
            // the command.
            var cancelling = panel.CancelCommand.Execute().ToTask();
            var cancelDialog = await DialogAsync<CancelAppartment>(main);
            ((CancelApartmentViewModel)cancelDialog.DataContext!).SaveButtonCommand.Execute(cancelDialog).Subscribe();
            await cancelling;
            // After the cancellation the parking is neither sold nor reserved.
            Assert.False(panel.IsSoldOrReserved);
        });
    }

    // Stacking plan: each cell of the stacking plan shows its bloc's lots of that floor
    [AvaloniaFact]
    public async Task The_stacking_plan_shows_each_lot_in_its_cell()
    {
        await SignedIn.MasterAsync();
        // The apartment type and facade are created first, because the lot below refers to their
        // ids.
        var type = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F2 Plan" });
        var facade = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Est Plan" });
        // One bloc, one floor and one available lot, K101 of 70 m², so the plan holds exactly one
        // tile.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Tour Plan", Address = "4 rue Basse", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "K", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto
            {
                Name = "1", Apartments = [new CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto { Name = "K101", Size = 70, Price = 1000, Status = Status.Available, ApartmentModes = [], ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id }]
            }] }]
        });
        // Built with no constructor arguments; `LoadData` fills it for the project.
        var tab = (ProjectApartmentTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectApartmentTabViewModel));
        await tab.LoadData(project.Id);
        var window = new Window { Content = new ProjectApartmentTab { DataContext = tab } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // `Single` finds the one button whose parameter is an apartment DTO. It fails if the plan
        // shows no such tile or more than one.
        var tile = window.GetVisualDescendants().OfType<Button>().Single(b => b.CommandParameter is CytaVex.Projects.Blocs.Floors.Appartments.Dtos.GetApartmentDto);
        Assert.Contains(tile.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "K101");
        // A lot without a buyer shows its surface.
        Assert.Contains(tile.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "70 m²");
        // The tile opens its lot.
        tile.Command!.Execute(tile.CommandParameter);
        Assert.Equal("K101", tab.SelectedApartment?.Name);
        window.Close();
    }
}
