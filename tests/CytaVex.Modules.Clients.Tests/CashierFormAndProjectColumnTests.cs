/*
 * Headless tests of the cash register list and its new-movement form. Two tests seed a project and
 * tag a movement with a random comment, then search the list by that tag. They check the project
 * or lot name on the single row that remains. The other two share FormOnScreenAsync, which hosts
 * the form right-aligned in a window of a laptop's height, as a side panel would. They then check
 * the form's layout and its name editor. NewProjectAsync, RecordAsync, MasterAsync, Loaded and
 * Until come from the statically imported test classes.
 */
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Modules.Cashier.Views;
using static CytaVex.Modules.Clients.Tests.CashierJobTests;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The cash register's project column and its new-movement form as a side panel shows it.</summary>
public class CashierFormAndProjectColumnTests
{
    /// <summary>
    /// Shorthand for a per-call service; each call asks the provider anew.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>A new movement's form, on the right of a window of a laptop's height, as the side panel hosts it.</summary>
    private static async Task<(Window Window, AddCashierPage Page, AddCashierViewModel Form)> FormOnScreenAsync()
    {
        await MasterAsync();
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        // A non-null ProjectList is taken as the form having finished its lookups, the same signal
        // RecordAsync waits on.
        await Until(() => form.ProjectList is not null);
        // Right alignment stops the page stretching to the window's 1280 pixels, so its bounds
        // reflect the width it asks for itself.
        var page = new AddCashierPage { DataContext = form, HorizontalAlignment = HorizontalAlignment.Right };
        var window = new Window { Content = page, Width = 1280, Height = 700 };
        window.Show();
        // Draining the UI dispatcher queue runs pending layout and binding work, so bounds and
        // visual descendants are current when the caller reads them.
        Dispatcher.UIThread.RunJobs();
        return (window, page, form);
    }

    // The register's rows name the project a movement was saved with.
    [AvaloniaFact]
    public async Task The_register_names_the_project_of_a_movement()
    {
        await MasterAsync();
        var project = await NewProjectAsync();
        // The tag is "CAP-" plus 6 hex digits. The search below matches it against the movement's
        // comment, so only this run's movement is left.
        var tag = "CAP-" + Guid.NewGuid().ToString("N")[..6];
        await RecordAsync(TransactionType.In, 420m, project.Id, tag);

        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        list.SearchText = tag;
        await Until(() => list.CashierList?.Count == 1);
        // Project is read null-conditionally, so a row with no project yields null and fails the
        // equality rather than throwing.
        Assert.Equal(project.Name, list.CashierList.Single().Project?.Name);
    }

    // The register's rows name the lot a payment was taken for, as its receipt does.
    [AvaloniaFact]
    public async Task The_register_names_the_lot_of_a_payment()
    {
        await MasterAsync();
        var tag = "CAL-" + Guid.NewGuid().ToString("N")[..6];
        // The apartment type and facade are created first because the apartment below refers to
        // them by id.
        var type = await Service<IApartmentTypeAppService>().CreateAsync(new CreateApartmentTypeDto { Name = "F3 " + tag });
        var facade = await Service<IApartmentFacadeAppService>().CreateAsync(new CreateApartmentFacadeDto { Name = "Sud " + tag });
        // The project nests one bloc, one floor and one apartment named "101", with an empty modes
        // collection, giving exactly one lot to pay for.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence " + tag, Blocs = [new CreateBlocDto { Name = "A", Floors = [new CreateFloorDto { Name = "1",
                Apartments = [new CreateApartmentDto { Name = "101", Size = 80, Price = 1000, ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id, ApartmentModes = [] }] }] }]
        });
        // Single both asserts the project has exactly one lot and returns it.
        var lot = (await Service<IApartmentAppService>().GetClientApartmentsByProjectIdAsync(project.Id)).Single();
        // The payment goes straight through the service rather than the form, so it can carry
        // PropertyType Apartment and the lot's id; the register resolves that pair to the lot's
        // name.
        await Service<ICashierAppService>().CreateAsync(new CreateCashierDto
        {
            ProjectId = project.Id, TransactionType = TransactionType.In, CashierType = CashierType.Cash, Amount = 20_000m, Date = DateTime.Today, Comment = tag,
            PropertyType = CashierPropertyType.Apartment, PropertyId = lot.Id
        });

        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        list.SearchText = tag;
        await Until(() => list.CashierList?.Count == 1);
        Assert.Equal("101", list.CashierList.Single().PropertyName);
    }

    // The form takes a panel's width, and its Save button can be reached on a window of 700 pixels.
    [AvaloniaFact]
    public async Task The_new_movement_form_is_a_panels_width_and_its_save_button_is_on_screen()
    {
        var (window, page, _) = await FormOnScreenAsync();
        // The width is measured on the right-aligned page, so it is the form's own width; for
        // example, 380 would fail with "width 380".
        Assert.True(page.Bounds.Width >= 400, $"width {page.Bounds.Width}");
        // The Save button is found by its Command being the form's SaveButtonCommand rather than
        // by its label. Single fails if no button or several buttons are bound to it.
        var save = window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == ((AddCashierViewModel)page.DataContext!).SaveButtonCommand);
        // The point (0, button height) is the button's bottom-left corner, translated into window
        // coordinates. TranslatePoint returns a nullable result, hence the null-forgiving
        // operator.
        var bottom = save.TranslatePoint(new Point(0, save.Bounds.Height), window)!.Value.Y;
        // The button's bottom must lie within the 700-pixel client area, so ending at 712 would
        // fail.
        Assert.True(bottom <= window.ClientSize.Height, $"save button ends at {bottom}");
        window.Close();
    }

    // "Add a cashier name" opens the name editor over the form; its save adds and selects the name.
    [AvaloniaFact]
    public async Task Add_a_cashier_name_opens_the_name_editor_whose_save_adds_the_name()
    {
        var (window, _, form) = await FormOnScreenAsync();
        await form.OpenAddCashierNamesViewCommand.Execute();
        // Running the dispatcher's jobs lets the editor be added to the visual tree before it is
        // searched for.
        Dispatcher.UIThread.RunJobs();
        var editor = window.GetVisualDescendants().OfType<AddEditCashierNameView>().Single();
        Assert.True(editor.IsEffectivelyVisible);
        // Assert.Same checks that the editor on screen is bound to the very instance the form
        // exposes as AddEditCashierNameVm.
        Assert.Same(form.AddEditCashierNameVm, editor.DataContext);

        var name = "Guichet " + Guid.NewGuid().ToString("N")[..6];
        form.AddEditCashierNameVm.Name = name;
        await form.AddEditCashierNameVm.SaveCommand.Execute();
        // Saving goes through the form's editor view model; the wait ends when the new name
        // reaches the form's searched names.
        await Until(() => form.SearchedCashierNames.Any(n => n.Name == name));
        Dispatcher.UIThread.RunJobs();
        // After the save and a dispatcher pass, the same editor control is no longer effectively
        // visible.
        Assert.False(editor.IsEffectivelyVisible);
        window.Close();
    }
}
