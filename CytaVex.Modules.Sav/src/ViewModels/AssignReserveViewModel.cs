/*
 * Edits who works on one reserve and when. The fields are prefilled from the reserve carried by
 * the context, suppliers load on first display, and the supplier's purchase orders reload each
 * time the selected supplier changes. Team mode and supplier mode exclude each other, and CanSave
 * needs a planned date plus either a supplier or a non-blank team. Saving parses the cost text and
 * sends one assign request. On success the panel closes; on failure a localized error shows and
 * the panel stays open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using CytaVex.Sav;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Sav.ViewModels;

/// <summary>Sliding panel: assigning a reserve to who works on it — an external supplier, or a company team — plus the provisional cost, optionally tied to a purchase order.</summary>
public class AssignReserveViewModel : LazyLoadedViewModelBase
{
    private readonly IReserveAppService _reserves;
    private readonly ISupplierAppService _suppliers;
    private readonly IPurchaseOrderAppService _orders;
    private readonly ReserveAssignmentContext _context;

    public AssignReserveViewModel(IReserveAppService reserves, ISupplierAppService suppliers, IPurchaseOrderAppService orders, ReserveAssignmentContext context)
    {
        _reserves = reserves;
        _suppliers = suppliers;
        _orders = orders;
        _context = context;

        // When the reserve has no planned date, the default is one week from today.
        PlannedDate = context.Reserve.PlannedDate ?? DateTime.Today.AddDays(7);
        Team = context.Reserve.AssignedTeam ?? string.Empty;
        // Team mode is chosen only when the reserve already has a non-blank team; otherwise the
        // panel opens in supplier mode.
        IsTeamMode = !string.IsNullOrWhiteSpace(context.Reserve.AssignedTeam);
        // The cost is formatted with the current culture, but SaveAsync accepts either a comma or
        // a dot as the decimal separator, so either round-trips.
        CostText = context.Reserve.ProvisionalCost?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AssignReserveViewModel>());

        // CanSave and IsSupplierMode are computed properties without setters, so the view is only
        // told they changed through these subscriptions.
        this.WhenAnyValue(x => x.SelectedSupplier, x => x.Team, x => x.IsTeamMode, x => x.PlannedDate)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));
        this.WhenAnyValue(x => x.IsTeamMode)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(IsSupplierMode)));
        // WhenAnyValue also emits the current value on subscription, so LoadOrdersAsync runs right
        // away and clears the order list while no supplier is selected.
        this.WhenAnyValue(x => x.SelectedSupplier)
            .Subscribe(supplier => LoadOrdersAsync());

        BeginLoading();
    }

    public string EditorTitle => LanguageLocalizer.Instance[_context.Reserve.Status == ReserveStatus.Assigned ? "ReserveReassign" : "ReserveAssign"];
    public string ReserveSummary => $"{_context.Reserve.Number} — {_context.Reserve.PropertyLabel}";

    /// <summary>True when the work is done by an internal team (no supplier); false when it is an external supplier.</summary>
    [Reactive]
    public bool IsTeamMode { get; set; }

    public bool IsSupplierMode => !IsTeamMode;

    [Reactive]
    public List<GetSupplierDto> Suppliers { get; set; } = [];

    [Reactive]
    public GetSupplierDto? SelectedSupplier { get; set; }

    /// <summary>Team mode: the company team assigned to the work.</summary>
    [Reactive]
    public string Team { get; set; } = string.Empty;

    [Reactive]
    public DateTime? PlannedDate { get; set; }

    [Reactive]
    public string CostText { get; set; } = string.Empty;

    [Reactive]
    public List<PurchaseOrderDto> Orders { get; set; } = [];

    [Reactive]
    public PurchaseOrderDto? SelectedOrder { get; set; }

    public bool HasOrders => Orders.Count > 0;

    [Reactive]
    public string Error { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool CanSave => PlannedDate is not null && (!IsTeamMode ? SelectedSupplier is not null : !string.IsNullOrWhiteSpace(Team));

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var supplierList = await _suppliers.GetSuppliersAsync();
        Suppliers = supplierList.OrderBy(supplier => supplier.CompanyName).ToList();
        // The existing supplier is matched by Id; if it is no longer in the list, SelectedSupplier
        // stays null and supplier mode cannot save.
        if (_context.Reserve.AssignedSupplierId is { } assigned)
            SelectedSupplier = Suppliers.FirstOrDefault(supplier => supplier.Id == assigned);
        this.RaisePropertyChanged(nameof(CanSave));
        Loaded();
    }

    /// <summary>The orders the selected supplier can carry — sent, in progress, received or settled — plus the reserve's current one, so it stays selectable.</summary>
    private async Task LoadOrdersAsync()
    {
        if (SelectedSupplier is null)
        {
            Orders = [];
            SelectedOrder = null;
            this.RaisePropertyChanged(nameof(HasOrders));
            return;
        }

        try
        {
            // Only the first 50 orders of the supplier are requested, so later ones are never
            // offered.
            var page = await _orders.GetPagedAsync(new PagedPurchaseOrderRequestDto { SupplierId = SelectedSupplier.Id, MaxResultCount = 50 });
            var offered = page.Items.Where(order => PurchaseOrder.IsCommittedStatus(order.Status)).ToList();
            // The linked order is fetched on its own only when the selected supplier is the one
            // already assigned and the filtered page lacks that order, for example because its
            // status is not committed or it fell outside the first 50. If the fetch fails, the
            // error is logged and the list is used without the order.
            if (_context.Reserve.CostPurchaseOrderId is { } linked && _context.Reserve.AssignedSupplierId == SelectedSupplier.Id && offered.All(order => order.Id != linked))
            {
                try { offered.Add(await _orders.GetAsync(linked)); }
                catch (Exception ex) { AppLog.Error(ex, "Bon de commande {Order} lié à la réserve {Reserve}", linked, _context.Reserve.Number); }
            }
            Orders = offered;
            var current = _context.Reserve.CostPurchaseOrderId;
            // The order is reselected by Id because the list holds freshly loaded objects. If the
            // linked order is absent from Orders, nothing is selected.
            SelectedOrder = current is null ? null : Orders.FirstOrDefault(order => order.Id == current);
        }
        catch (Exception)
        {
            Orders = [];
        }
        // HasOrders is derived from Orders, so it is raised by hand on both the success and the
        // failure path.
        this.RaisePropertyChanged(nameof(HasOrders));
    }

    private async Task SaveAsync()
    {
        // Saving is skipped when the required fields are missing, even if the command runs.
        if (!CanSave)
            return;

        Error = string.Empty;
        decimal? cost = null;
        if (!string.IsNullOrWhiteSpace(CostText))
        {
            // Spaces are removed and commas become dots before an invariant parse, so "1 234,50"
            // becomes "1234.50" and parses to 1234.50. Blank text sends a null cost.
            if (!decimal.TryParse(CostText.Replace(" ", string.Empty).Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed))
            {
                Error = LanguageLocalizer.Instance["ReserveCostNotANumber"];
                this.RaisePropertyChanged(nameof(HasError));
                return;
            }
            cost = parsed;
        }

        try
        {
            await _reserves.AssignAsync(new AssignReserveDto
            {
                ReserveId = _context.Reserve.Id,
                SupplierId = IsTeamMode ? null : SelectedSupplier?.Id,
                Team = IsTeamMode ? Team.Trim() : null,
                PlannedDate = PlannedDate,
                ProvisionalCost = cost,
                CostPurchaseOrderId = IsTeamMode ? null : SelectedOrder?.Id,
            });
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as the localization key.
            Error = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
