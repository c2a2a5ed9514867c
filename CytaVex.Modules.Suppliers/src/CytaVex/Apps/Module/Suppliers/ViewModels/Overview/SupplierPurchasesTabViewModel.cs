/*
 * Shows one supplier's purchase orders, obligation schedule and invoices in three sub-tabs,
 * together with committed, invoiced and open totals. LoadData stores the supplier id and runs
 * RefreshAsync inside the base class's WhileLoadingAsync. The refresh clears the record of loaded
 * sub-tabs, loads the totals and the schedule, marks the schedule as loaded and then fetches the
 * selected sub-tab. Later tab switches fetch each remaining sub-tab once, and the order, due and
 * invoice commands reload the whole tab after their detail view returns. Every loader returns
 * without calling a service while no supplier is set.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Modularity;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

/// <summary>
/// Order-side view of a supplier: the purchase orders placed with them, the obligation schedule
/// the purchases generate and the supplier's invoices, plus committed / invoiced / open totals.
/// </summary>
/// <remarks>
/// Sub-tabs: Orders (<see cref="PagedListViewModelBase"/>-driven), Schedule and Invoices. The schedule
/// is loaded on every reload; the other sub-tabs fetch lazily on select.
/// </remarks>
public class SupplierPurchasesTabViewModel : PagedListViewModelBase
{
    private readonly IPurchaseOrderAppService _orders;
    private readonly ISupplierDueAppService _dues;
    private readonly IInvoiceReconciliationAppService _reconciliation;

    /// <summary>
    /// Stays Guid.Empty until LoadData is called; each loader checks it first.
    /// </summary>
    private Guid _supplierId;

    // Keys of the sub-tabs whose data has been loaded since the last reload.
    private readonly HashSet<string> _fetched = new(StringComparer.Ordinal);

    public SupplierPurchasesTabViewModel(IPurchaseOrderAppService orders, ISupplierDueAppService dues,
        IInvoiceReconciliationAppService reconciliation)
    {
        _orders = orders;
        _dues = dues;
        _reconciliation = reconciliation;

        // The first string of each option ("Orders", "Schedule", "Invoices") must match the cases
        // in FetchSelectedAsync and the "Schedule" key that RefreshAsync marks as loaded.
        TabStrip = new TabLayoutSet("SupplierPurchases",
        [
            new TabOption("Orders", "PurchaseOrders", true),
            new TabOption("Schedule", "SupplierSchedule", false),
            new TabOption("Invoices", "Invoices", false)
        ]);
        
        // WhenAnyValue also emits the current key when it subscribes, but no supplier is set yet,
        // so that first call returns at once. Each later tab change may start a lazy fetch.
        this.WhenAnyValue(x => x.TabStrip.SelectedKey)
            .Subscribe(key => LoadSelectedTabAsync());

        Orders = [];
        Dues = [];
        Invoices = [];
        // These placeholders remain until LoadTotalsAsync and LoadScheduleAsync overwrite them
        // with Money.Exact output.
        CommittedText = "0,00";
        InvoicedText = "0,00";
        OpenDueText = "0,00";

        OpenOrderCommand = ReactiveCommand.CreateFromTask<SupplierOrderRow>(async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // A null row, or a type the entity UI reports it cannot open, ends the command without
            // a reload.
            if (row is null || !entityUi.CanOpen("purchase-order"))
                return;

            await entityUi.OpenDetailAsync(new EntityRef("purchase-order", row.Dto.Id), null);
            // The reload starts only after the detail call has completed.
            await ReloadAsync();
        });

        OpenProjectCommand = ReactiveCommand.CreateFromTask<SupplierOrderRow>(async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            var carriers = ApplicationServiceProvider.ResolveService<ICarrierRegistry>();

            // Both the carrier type and the carrier id must be present. The registry then maps the
            // carrier type to an entity type, and an unmapped type ends the command. Unlike the
            // other commands, this one does not reload afterwards.
            if (row?.Dto.CarrierType is not { } carrierType || row.Dto.CarrierId is not { } carrierId)
                return;
            if (carriers.EntityTypeOf(carrierType) is not { } entityType || !entityUi.CanOpen(entityType))
                return;

            await entityUi.OpenDetailAsync(new EntityRef(entityType, carrierId), null);
        });

        PayDueCommand = ReactiveCommand.CreateFromTask<SupplierDueRow>(async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // Rows whose CanPay is false are ignored even when the entity UI could open a supplier
            // due.
            if (row is null || !row.CanPay || !entityUi.CanOpen("supplier-due"))
                return;

            await entityUi.OpenDetailAsync(new EntityRef("supplier-due", row.Dto.Id), null);
            await ReloadAsync();
        });

        OpenInvoiceCommand = ReactiveCommand.CreateFromTask<SupplierInvoiceRow>(async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            if (row is null || !entityUi.CanOpen("invoice"))
                return;

            await entityUi.OpenDetailAsync(new EntityRef("invoice", row.Dto.InvoiceId), null);
            await ReloadAsync();
        });

        ReloadCommand = ReactiveCommand.CreateFromTask(ReloadAsync);
    }

    // --- Reload / lazy fetch ---
    /// <summary>Whole-tab refresh.</summary>
    public ReactiveCommand<Unit, Unit> ReloadCommand { get; }
    
    public TabLayoutSet TabStrip { get; }

    /// <summary>The current page of purchase orders placed with the supplier.</summary>
    [Reactive]
    public ObservableCollection<SupplierOrderRow> Orders { get; set; }

    public bool HasOrders => Orders.Count > 0;

    /// <summary>
    /// The base class's paging calls this with its current PageSkipCount and PageSize. Orders is
    /// therefore the only sub-tab that is paged.
    /// </summary>
    protected override Task LoadPageAsync() => LoadOrdersAsync();

    private async Task LoadOrdersAsync()
    {
        if (_supplierId == Guid.Empty)
            return;
        var page = await _orders.GetPagedAsync(new PagedPurchaseOrderRequestDto
        {
            SupplierId = _supplierId,
            SkipCount = PageSkipCount,
            MaxResultCount = PageSize,
        });

        Orders = new ObservableCollection<SupplierOrderRow>(page.Items.Select(order => new SupplierOrderRow(order)));
        // The server's total count and the size of this page feed the base class's paging totals.
        UpdatePagingTotals(page.TotalCount, Orders.Count);
        // HasOrders is a computed property, so replacing the collection does not notify it; it is
        // raised here. The other loaders do the same for HasDues and HasInvoices.
        this.RaisePropertyChanged(nameof(HasOrders));
    }

    [Reactive]
    public ObservableCollection<SupplierDueRow> Dues { get; set; }

    public bool HasDues => Dues.Count > 0;

    [Reactive]
    public ObservableCollection<SupplierInvoiceRow> Invoices { get; set; }

    public bool HasInvoices => Invoices.Count > 0;

    /// <summary>This supplier's commitment.</summary>
    [Reactive]
    public string CommittedText { get; set; }

    /// <summary>What has actually arrived as bills.</summary>
    [Reactive]
    public string InvoicedText { get; set; }

    /// <summary>What is still owed — the schedule's open total, not committed minus invoiced.</summary>
    [Reactive]
    public string OpenDueText { get; set; }

    public ReactiveCommand<SupplierOrderRow, Unit> OpenOrderCommand { get; }
    public ReactiveCommand<SupplierOrderRow, Unit> OpenProjectCommand { get; }
    public ReactiveCommand<SupplierDueRow, Unit> PayDueCommand { get; }
    public ReactiveCommand<SupplierInvoiceRow, Unit> OpenInvoiceCommand { get; }

    private async Task LoadScheduleAsync()
    {
        if (_supplierId == Guid.Empty)
            return;
        var schedule = await _dues.GetScheduleAsync(_supplierId, true, null, null);

        Dues = new ObservableCollection<SupplierDueRow>(schedule.Dues.Select(due => new SupplierDueRow(due)));
        // The open total comes from the schedule and is refreshed with it. Committed and invoiced
        // change only in LoadTotalsAsync.
        OpenDueText = Money.Exact(schedule.OpenTotal);
        this.RaisePropertyChanged(nameof(HasDues));
    }

    private async Task LoadInvoicesAsync()
    {
        if (_supplierId == Guid.Empty)
            return;
        var invoices = await _reconciliation.GetInvoicesForSupplierAsync(_supplierId);

        Invoices = new ObservableCollection<SupplierInvoiceRow>(
            invoices.Select(invoice => new SupplierInvoiceRow(invoice)));
        this.RaisePropertyChanged(nameof(HasInvoices));
    }

    private async Task LoadTotalsAsync()
    {
        if (_supplierId == Guid.Empty)
            return;
        var totals = await _orders.GetSupplierTotalsAsync(_supplierId);

        CommittedText = Money.Exact(totals.Committed);
        InvoicedText = Money.Exact(totals.Invoiced);
    }

    /// <summary>Loads the selected sub-tab's data once; nothing happens when it was already loaded.</summary>
    private async Task FetchSelectedAsync()
    {
        var key = TabStrip.SelectedKey;
        if (key is null)
            return;
        // Add returns false when the key is already present. The key is marked before the await,
        // so a reselection during the fetch does not start a second load.
        if (!_fetched.Add(key))
            return;

        try
        {
            switch (key)
            {
                case "Orders":
                    // Fetching the Orders sub-tab always starts again at page 1.
                    CurrentPage = 1;
                    await LoadOrdersAsync();
                    break;
                case "Schedule":
                    await LoadScheduleAsync();
                    break;
                case "Invoices":
                    await LoadInvoicesAsync();
                    break;
            }
        }
        catch
        {
            // Removing the key on failure lets the next selection or reload retry that sub-tab;
            // the exception is then rethrown.
            _fetched.Remove(key);
            throw;
        }
    }

    /// <summary>Lazily loads the selected sub-tab on select, unless it was already loaded.</summary>
    private Task LoadSelectedTabAsync()
    {
        if (_supplierId == Guid.Empty)
            return Task.CompletedTask;
        var key = TabStrip.SelectedKey;
        // This check avoids entering WhileLoadingAsync for a sub-tab that is already loaded.
        // FetchSelectedAsync checks again through _fetched.Add.
        if (key is null || _fetched.Contains(key))
            return Task.CompletedTask;
        return WhileLoadingAsync(FetchSelectedAsync);
    }

    /// <summary>
    /// The base class's own load step does nothing; data arrives only through LoadData or
    /// ReloadAsync.
    /// </summary>
    protected override Task OnLoadAsync() => Task.CompletedTask;

    /// <summary>Reloads the totals and the schedule, then the selected sub-tab.</summary>
    private async Task RefreshAsync()
    {
        if (_supplierId == Guid.Empty)
            return;
        // Clearing the set forgets every earlier fetch, so each sub-tab loads again when it is
        // next shown.
        _fetched.Clear();
        await LoadTotalsAsync();
        await LoadScheduleAsync();
        // The schedule was just loaded, and marking it means FetchSelectedAsync skips it. For
        // example, with Schedule selected a reload calls GetScheduleAsync once, not twice.
        _fetched.Add("Schedule");
        await FetchSelectedAsync();
    }

    /// <summary>
    /// ReloadCommand and the three reloading commands all go through this method.
    /// </summary>
    public Task ReloadAsync() => WhileLoadingAsync(RefreshAsync);

    /// <summary>Sets the supplier and reloads the tab.</summary>
    public Task LoadData(Guid supplierId)
    {
        // Nothing compares the new id with the old one, so calling LoadData with the same supplier
        // still runs a full reload.
        _supplierId = supplierId;
        return ReloadAsync();
    }
}
