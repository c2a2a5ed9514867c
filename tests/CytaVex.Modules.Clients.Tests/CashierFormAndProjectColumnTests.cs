using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Cashiers;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Modules.Cashier.Views;
using static CytaVex.Modules.Clients.Tests.CashierJobTests;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The cash register's project column and its new-movement form as a side panel shows it.</summary>
public class CashierFormAndProjectColumnTests
{
    /// <summary>A new movement's form, on the right of a window of a laptop's height, as the side panel hosts it.</summary>
    private static async Task<(Window Window, AddCashierPage Page, AddCashierViewModel Form)> FormOnScreenAsync()
    {
        await MasterAsync();
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        await Until(() => form.ProjectList is not null);
        var page = new AddCashierPage { DataContext = form, HorizontalAlignment = HorizontalAlignment.Right };
        var window = new Window { Content = page, Width = 1280, Height = 700 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return (window, page, form);
    }

    // The register's rows name the project a movement was saved with.
    [AvaloniaFact]
    public async Task The_register_names_the_project_of_a_movement()
    {
        await MasterAsync();
        var project = await NewProjectAsync();
        var tag = "CAP-" + Guid.NewGuid().ToString("N")[..6];
        await RecordAsync(TransactionType.In, 420m, project.Id, tag);

        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        list.SearchText = tag;
        await Until(() => list.CashierList?.Count == 1);
        Assert.Equal(project.Name, list.CashierList.Single().Project?.Name);
    }

    // The form takes a panel's width, and its Save button can be reached on a window of 700 pixels.
    [AvaloniaFact]
    public async Task The_new_movement_form_is_a_panels_width_and_its_save_button_is_on_screen()
    {
        var (window, page, _) = await FormOnScreenAsync();
        Assert.True(page.Bounds.Width >= 400, $"width {page.Bounds.Width}");
        var save = window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == ((AddCashierViewModel)page.DataContext!).SaveButtonCommand);
        var bottom = save.TranslatePoint(new Point(0, save.Bounds.Height), window)!.Value.Y;
        Assert.True(bottom <= window.ClientSize.Height, $"save button ends at {bottom}");
        window.Close();
    }

    // "Add a cashier name" opens the name editor over the form; its save adds and selects the name.
    [AvaloniaFact]
    public async Task Add_a_cashier_name_opens_the_name_editor_whose_save_adds_the_name()
    {
        var (window, _, form) = await FormOnScreenAsync();
        await form.OpenAddCashierNamesViewCommand.Execute();
        Dispatcher.UIThread.RunJobs();
        var editor = window.GetVisualDescendants().OfType<AddEditCashierNameView>().Single();
        Assert.True(editor.IsEffectivelyVisible);
        Assert.Same(form.AddEditCashierNameVm, editor.DataContext);

        var name = "Guichet " + Guid.NewGuid().ToString("N")[..6];
        form.AddEditCashierNameVm.Name = name;
        await form.AddEditCashierNameVm.SaveCommand.Execute();
        await Until(() => form.SearchedCashierNames.Any(n => n.Name == name));
        Dispatcher.UIThread.RunJobs();
        Assert.False(editor.IsEffectivelyVisible);
        window.Close();
    }
}
