/*
 * Headless Avalonia tests that drive the purchases module through its services and view models.
 * Shared helpers create a fresh supplier and project per test and save a one-line draft purchase
 * order. Tests combine service calls, whose refusals surface as exceptions carrying a message key,
 * with view models whose Rows, Lines, Error or Message properties are checked after
 * Session.LoadedAsync. One test walks every menu page of the purchases, listings and rentals
 * modules, resolving each view through the application's view locator and hosting it in one
 * window.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Modules.Purchases.ViewModels;
using CytaVex.Modules.Purchases.Views;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>Jobs of the purchases, through the module's view models and services as the program joins them.</summary>
public class PurchasesJobTests
{
    /// <summary>
    /// Resolves a new service instance on every call; tests fetch services where they need them.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Creates a supplier whose company name ends in a random six-character slice, with every
    /// optional text field set to an empty string. It also creates a project with an empty bloc
    /// list, and returns both ids for the order and request helpers.
    /// </summary>
    private static async Task<(Guid Supplier, Guid Project)> SupplierAndProjectAsync()
    {
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier
        {
            CompanyName = "Fournisseur " + Guid.NewGuid().ToString("N")[..6],
            Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
        });
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        return (supplier.Id, project.Id);
    }

    private static async Task<PurchaseOrderDto> DraftAsync(Guid supplier, Guid project, string subject) =>
        await Service<IPurchaseOrderAppService>().SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier, Carrier = new CarrierRef("promotion", project), Subject = subject,
            Lines = [new PurchaseOrderLineDto { Designation = "Ciment CPJ 45", Quantity = 10, UnitPrice = 1200m, VatRate = 19 }],
        });

    [AvaloniaFact]
    public async Task The_menu_offers_the_purchases_pages()
    {
        var master = await Session.MasterAsync();
        var pages = master.MenuItems.Select(item => item.Type).ToList();
        Assert.Contains(typeof(PriceRequestsViewModel), pages);
        Assert.Contains(typeof(PurchaseOrdersViewModel), pages);
        Assert.Contains(typeof(SupplierDuesViewModel), pages);
        Assert.Contains(typeof(FrameworkContractsViewModel), pages);
    }

    // A request for quotation with lines and consulted suppliers lists on its page; the rules refuse a request without lines
    [AvaloniaFact]
    public async Task A_request_for_quotation_is_listed_and_one_without_lines_is_refused()
    {
        await Session.MasterAsync();
        // Only the supplier is needed here; the project is discarded.
        var (supplier, _) = await SupplierAndProjectAsync();
        var requests = Service<IPriceRequestService>();
        // The request has one line and one consulted supplier whose offer holds nothing but the
        // supplier id.
        var saved = await requests.SaveAsync(new PriceRequestDto
        {
            Subject = "Gros œuvre bloc A",
            Lines = [new PriceRequestLineDto { Designation = "Béton B25", Quantity = 40, Unit = "m3" }],
            Offers = [new PriceRequestOfferDto { SupplierId = supplier }],
        });

        var page = ApplicationServiceProvider.CreateInstance<PriceRequestsViewModel>();
        await Session.LoadedAsync(page);
        Assert.Null(page.LoadErrorText);
        var row = Assert.Single(page.Rows, r => r.Id == saved.Id);
        // With one consulted supplier and no other offer data, the row's offers text reads "0 /
        // 1".
        Assert.Equal("0 / 1", row.OffersText);
        Assert.True(row.CanDelete);

        // Any exception type is accepted; only its message, the rule key "PriceRequestNeedsLines",
        // is checked.
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => requests.SaveAsync(new PriceRequestDto
        {
            Subject = "Sans poste", Offers = [new PriceRequestOfferDto { SupplierId = supplier }],
        }));
        Assert.Equal("PriceRequestNeedsLines", refused.Message);
    }

    // A draft order lists on the orders page; a draft without subject is refused
    [AvaloniaFact]
    public async Task A_draft_order_lists_on_the_orders_page_and_one_without_subject_is_refused()
    {
        await Session.MasterAsync();
        var (supplier, project) = await SupplierAndProjectAsync();
        var order = await DraftAsync(supplier, project, "Fourniture ciment");
        Assert.Equal(PurchaseOrderStatus.Draft, order.Status);
        // 10 × 1200 = 12 000, plus 19 % VAT (2 280), gives 14 280.
        Assert.Equal(14280m, order.TotalInclTax);

        var page = ApplicationServiceProvider.CreateInstance<PurchaseOrdersViewModel>();
        await Session.LoadedAsync(page);
        Assert.Contains(page.Orders, row => row.Dto.Id == order.Id);

        // A subject of a single space counts as missing, so the draft save must throw.
        await Assert.ThrowsAnyAsync<Exception>(() => DraftAsync(supplier, project, " "));
    }

    // In the order editor, the retention amount shown follows the percentage typed, and the
    // remainder shown follows the framework picked
    [AvaloniaFact]
    public async Task The_order_editor_shows_the_retention_and_the_framework_remainder_picked()
    {
        await Session.MasterAsync();
        var (supplier, _) = await SupplierAndProjectAsync();
        // Gives the supplier a framework contract so the editor has exactly one to offer once the
        // supplier is picked.
        await Service<IFrameworkContractService>().SaveAsync(new FrameworkContractDto { SupplierId = supplier, Subject = "Béton", Ceiling = 5_000_000m });
        var editor = ApplicationServiceProvider.CreateInstance<AddEditPurchaseOrderViewModel>();
        await Session.LoadedAsync(editor);
        // WhenAnyValue pushes the current value on subscription and again on each change, so these
        // locals always hold the editor's latest texts.
        string retention = null, remaining = null;
        editor.WhenAnyValue(x => x.DraftRetentionText).Subscribe(text => retention = text);
        editor.WhenAnyValue(x => x.FrameworkRemainingText).Subscribe(text => remaining = text);

        await editor.AddLineCommand.Execute();
        // A priced line gives the retention a base to be computed from.
        editor.Lines[^1].UnitPrice = 1000m;
        // The text at the default percentage is kept so the change caused by setting 10 % can be
        // seen.
        var atDefault = retention;
        editor.EditRetention = 10;
        Assert.NotEqual(atDefault, retention);
        Assert.Equal(editor.DraftRetentionText, retention);

        // Picking the supplier makes the editor load that supplier's framework contracts without
        // the test awaiting it. The loop pumps the dispatcher every 25 ms, up to 100 times, until
        // the list is filled.
        editor.EditSupplier = editor.Suppliers.Single(s => s.Id == supplier);
        for (var i = 0; i < 100 && editor.FrameworkContracts.Count == 0; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        // Choosing the single contract must yield a non-empty remainder text that the subscription
        // has also received.
        editor.EditFramework = Assert.Single(editor.FrameworkContracts);
        Assert.False(string.IsNullOrEmpty(remaining));
        Assert.Equal(editor.FrameworkRemainingText, remaining);
    }

    // The order sheet opens in a window with its tabs built from the view's pieces
    [AvaloniaFact]
    public async Task The_order_sheet_and_the_quotation_editor_open_in_a_window()
    {
        await Session.MasterAsync();
        var (supplier, project) = await SupplierAndProjectAsync();
        var order = await DraftAsync(supplier, project, "Menuiserie");

        // The sheet is built from the draft order's DTO, and the view builds its tabs once shown
        // and pumped.
        var sheet = ApplicationServiceProvider.CreateInstance<PurchaseOrderOverviewViewModel>(order);
        var window = new Window { Content = new PurchaseOrderOverviewView { DataContext = sheet, ViewModel = sheet }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(sheet);
        // The test has no assertion; it passes when building, loading and laying out both views
        // throws nothing.
        Dispatcher.UIThread.RunJobs();

        // The quotation editor is swapped into the same window without a load step, and only its
        // construction and layout are exercised.
        var editor = ApplicationServiceProvider.CreateInstance<AddEditPriceRequestViewModel>();
        window.Content = new AddEditPriceRequestView { DataContext = editor, ViewModel = editor };
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // Receiving goods needs a sent order
    [AvaloniaFact]
    public async Task Goods_cannot_be_received_on_a_draft_order()
    {
        await Session.MasterAsync();
        var (supplier, project) = await SupplierAndProjectAsync();
        var order = await DraftAsync(supplier, project, "Carrelage");

        // The receipt context wraps the still-draft order, so its one order line gives exactly one
        // receipt line.
        var receipt = ApplicationServiceProvider.CreateInstance<GoodsReceiptViewModel>(new GoodsReceiptContext(order));
        await Session.LoadedAsync(receipt);
        Assert.Null(receipt.LoadErrorText);
        Assert.Single(receipt.Lines);
        // Saving a receipt against a draft order must leave a non-empty Message instead of
        // recording goods.
        await receipt.SaveCommand.Execute();
        Assert.False(string.IsNullOrEmpty(receipt.Message));
    }

    // A framework contract lists with its ceiling and closes; one without ceiling is refused
    [AvaloniaFact]
    public async Task A_framework_contract_lists_and_closes_and_one_without_ceiling_is_refused()
    {
        await Session.MasterAsync();
        var (supplier, _) = await SupplierAndProjectAsync();
        var contracts = Service<IFrameworkContractService>();
        var contract = await contracts.SaveAsync(new FrameworkContractDto { SupplierId = supplier, Subject = "Béton prêt à l'emploi", Ceiling = 5_000_000m });

        var page = ApplicationServiceProvider.CreateInstance<FrameworkContractsViewModel>();
        await Session.LoadedAsync(page);
        var row = Assert.Single(page.Rows, r => r.Id == contract.Id);
        Assert.True(row.IsActive);

        // Closing goes through the service, and the status is re-read rather than taken from the
        // page row.
        await contracts.CloseAsync(contract.Id);
        Assert.Equal(FrameworkContractStatus.Closed, (await contracts.GetAsync(contract.Id)).Status);

        var refused = await Assert.ThrowsAnyAsync<Exception>(() => contracts.SaveAsync(new FrameworkContractDto { SupplierId = supplier, Subject = "Sans plafond" }));
        // The refusal surfaces as an exception whose message is the rule key.
        Assert.Equal("FrameworkNeedsCeiling", refused.Message);
    }

    // The assistant's purchases tools answer from the supplier schedule
    [AvaloniaFact]
    public async Task The_assistant_purchases_tools_read_the_supplier_schedule()
    {
        await Session.MasterAsync();
        // The module is built directly, and its tools are looked up by their Name strings as
        // declared.
        var tools = new PurchasesModule().GetAiTools().ToList();
        Assert.Contains(tools, tool => tool.Name == "extraire_bon_commande_joint");
        var aged = tools.Single(tool => tool.Name == "balance_agee_fournisseurs");
        // The aged-balance tool runs with an empty argument dictionary and must not return a
        // refused result.
        var result = await aged.ExecuteAsync(new Dictionary<string, string>());
        Assert.False(result.IsRefused);
    }

    // The screens of the three modules open from the menu, each with its view model
    [AvaloniaFact]
    public async Task Every_page_of_the_purchases_listings_and_rentals_menus_opens()
    {
        var master = await Session.MasterAsync();
        var modules = new[] { "CytaVex.Modules.Purchases", "CytaVex.Modules.Listings", "CytaVex.Modules.Rentals" };
        // Keeps only menu items whose Type is non-null and comes from one of the three module
        // assemblies, compared by simple assembly name.
        var pages = master.MenuItems.Select(item => item.Type).Where(type => type is not null && modules.Contains(type.Assembly.GetName().Name)).ToList();
        // Exactly 13 pages are expected, so adding or removing a menu page in these modules
        // changes this count.
        Assert.Equal(13, pages.Count);
        var window = new Window { Width = 1200, Height = 800 };
        window.Show();
        foreach (var type in pages)
        {
            var viewModel = ApplicationServiceProvider.CreateInstance(type);
            // The view comes from the bootstrapper's view locator for the view model type and is
            // cast to Control for hosting; the null-forgiving operator means a missing view fails
            // at the next line.
            var view = (Control)CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(type)!;
            view.DataContext = viewModel;
            window.Content = view;
            // Only lazy-loaded view models are awaited; the others are just laid out by the
            // dispatcher pump.
            if (viewModel is CytaVex.Apps.MVVM.ViewModels.LazyLoadedViewModelBase lazy)
                await Session.LoadedAsync(lazy);
            Dispatcher.UIThread.RunJobs();
            // View models that are not ViewModelBase pass automatically, and the type name in the
            // message identifies the page that failed.
            Assert.True(viewModel is not CytaVex.Apps.MVVM.ViewModels.ViewModelBase page || page.LoadErrorText is null, type.Name);
        }
        window.Close();
    }

    // A one-off due needs a supplier, then shows on the supplier schedule
    [AvaloniaFact]
    public async Task A_one_off_due_needs_a_supplier_and_then_shows_on_the_schedule()
    {
        await Session.MasterAsync();
        var (supplier, _) = await SupplierAndProjectAsync();
        // The due is first confirmed with a label and an amount but no supplier, which must raise
        // HasError.
        var due = ApplicationServiceProvider.CreateInstance<AdHocDueViewModel>();
        await Session.LoadedAsync(due);
        due.Label = "Location échafaudage";
        due.Amount = 45000m;
        await due.ConfirmCommand.Execute();
        Assert.True(due.HasError);

        // The supplier is picked from the view model's own Suppliers list, matched by the id
        // created above.
        due.SelectedSupplier = due.Suppliers.Single(s => s.Id == supplier);
        await due.ConfirmCommand.Execute();
        Assert.False(due.HasError, due.Error);

        var schedule = ApplicationServiceProvider.CreateInstance<SupplierDuesViewModel>();
        await Session.LoadedAsync(schedule);
        // The schedule must show the due against that supplier with its full 45 000 still
        // remaining.
        Assert.Contains(schedule.Dues, row => row.Dto.SupplierId == supplier && row.Dto.Remaining == 45000m);
    }
}
