/*
 * Exercises the supplier module as a user would: the add form's validation and save, the supplier
 * list in the menu, a supplier record opened in a window, and the assistant tool that proposes a
 * supplier. SavedSupplierAsync fills in and saves the form, finds the new supplier by its unique
 * name, and reloads it by id, so checks see what was stored. Names carry a GUID fragment so
 * repeated runs don't collide.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.Module.Suppliers;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.Module.Suppliers.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Startup;
using CytaVex.Modularity;
using CytaVex.Suppliers;
using static CytaVex.Apps.Tests.CrmJobTests;

namespace CytaVex.Apps.Tests;

/// <summary>One test per supplier job, through the module's view models as the program joins them.</summary>
public class SupplierJobTests
{
    private static async Task<Supplier> SavedSupplierAsync(string name)
    {
        var form = Create<AddSupplierViewModel>();
        await LoadedAsync(form);
        form.CompanyName = name;
        form.Phone = "0550001122";
        await form.SaveCommand.Execute();
        // An empty Error after saving means the form accepted the supplier.
        Assert.Empty(form.Error);
        var suppliers = await ApplicationServiceProvider.CreatePerCallService<ISupplierAppService>().GetSuppliersAsync();
        // The list lookup only gives the id; GetByIdAsync then returns the full Supplier that the
        // tests compare with.
        return await ApplicationServiceProvider.CreatePerCallService<ISupplierAppService>().GetByIdAsync(suppliers.Single(s => s.CompanyName == name).Id);
    }

    // The form refuses a supplier without a name and saves a named one.
    [AvaloniaFact]
    public async Task The_supplier_form_refuses_an_empty_name_and_saves_a_named_supplier()
    {
        await SignedIn.MasterAsync();
        var form = Create<AddSupplierViewModel>();
        await LoadedAsync(form);
        await form.SaveCommand.Execute();
        // Saving with no company name must leave an error on the form.
        Assert.False(string.IsNullOrEmpty(form.Error));

        var name = "Béton Plus " + Guid.NewGuid().ToString("N")[..5];
        var saved = await SavedSupplierAsync(name);
        Assert.Equal("0550001122", saved.Phone);
    }

    // The list shows the suppliers; the module puts it in the menu.
    [AvaloniaFact]
    public async Task The_supplier_list_is_in_the_menu_and_shows_a_new_supplier()
    {
        var master = await SignedIn.MasterAsync();
        Assert.Contains(master.MenuItems, item => item.Type == typeof(SupplierListViewModel));
        var name = "Acier Sud " + Guid.NewGuid().ToString("N")[..5];
        await SavedSupplierAsync(name);

        var list = Create<SupplierListViewModel>();
        // SupplierList may still be null or stale, hence the ?. and the != true; the loop polls
        // until the new name shows up.
        for (var wait = 0; wait < 100 && list.SupplierList?.Any(s => s.CompanyName == name) != true; wait++)
            await Task.Delay(50);
        Assert.Contains(list.SupplierList, s => s.CompanyName == name);
    }

    // The record opens through the entity UI and shows its tabs in a window.
    [AvaloniaFact]
    public async Task A_supplier_record_opens_with_its_overview_and_purchases()
    {
        await SignedIn.MasterAsync();
        var supplier = await SavedSupplierAsync("Bois Nord " + Guid.NewGuid().ToString("N")[..5]);
        // The entity UI must be able to open supplier records before the record itself is built.
        Assert.True(ApplicationServiceProvider.ResolveService<IEntityUi>().CanOpen(SupplierUiProvider.Supplier));

        var record = Create<SupplierOverviewViewModel>(supplier);
        var window = new Window { Content = new SupplierOverviewPage { DataContext = record } };
        window.Show();
        await LoadedAsync(record);
        // The record's title must be the saved company name.
        Assert.Equal(supplier.CompanyName, record.Title);
        Assert.NotNull(record.OverViewTabVm);
        Assert.NotNull(record.PurchasesTabVm);
        Assert.NotNull(record.ActivityTabVm);
        window.Close();
    }

    // The assistant's supplier tool asks for a name first, and creates the card only on confirmation.
    [AvaloniaFact]
    public async Task The_assistant_proposes_a_supplier_and_creates_it_on_confirmation()
    {
        await SignedIn.MasterAsync();
        var tool = AppBootstrapper.Modules.Modules.OfType<SuppliersModule>().Single().GetAiTools().Single(t => t.Name == "proposer_fournisseur");

        // A phone number alone, with no name, must produce no action to confirm.
        var vague = await tool.ExecuteAsync(new Dictionary<string, string> { ["parametres"] = "0661223344" });
        Assert.Null(vague.Action);

        var name = "Batimex" + Guid.NewGuid().ToString("N")[..5];
        var proposal = await tool.ExecuteAsync(new Dictionary<string, string> { ["parametres"] = name + " 0661223344" });
        var suppliers = ApplicationServiceProvider.CreatePerCallService<ISupplierAppService>();
        // Nothing is created until the proposed action runs.
        Assert.DoesNotContain(await suppliers.GetSuppliersAsync(), s => s.CompanyName == name);
        // Running the action creates the supplier; the check also confirms that the phone number
        // was split from the name.
        await proposal.Action!.ExecuteAsync();
        Assert.Contains(await ApplicationServiceProvider.CreatePerCallService<ISupplierAppService>().GetSuppliersAsync(),
            s => s.CompanyName == name && s.Phone == "0661223344");
    }
}
