/*
 * Drives a sliding form that creates a one-off supplier due. The constructor stores the services
 * and the optional supplier and carrier presets, wires the confirm and close commands, and starts
 * the lazy load. OnLoadAsync fills the supplier, expense account and VAT rate lists, applies the
 * presets, loads the carrier's allocations, and only then starts watching for carrier changes.
 * ConfirmAsync checks that a supplier is chosen and sends one create request built from the
 * current selections. On success it closes the panel; on failure it puts the exception message in
 * Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Allocations;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Clients.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

public class AdHocDueViewModel : LazyLoadedViewModelBase
{
    private readonly ISupplierDueAppService _dues;
    private readonly ISupplierAppService _suppliers;
    private readonly IAllocationRegistry _allocations;
    private readonly IAccountAppService _accounts;
    private readonly IVatRateService _rates;

    /// <summary>Optional preselections passed in by the caller.</summary>
    private readonly Guid? _presetSupplierId;
    private readonly CarrierRef? _presetCarrier;

    [Reactive] public List<SelectItemDto> Suppliers { get; set; } = new();
    [Reactive] public SelectItemDto? SelectedSupplier { get; set; }
    [Reactive] public CarrierRef? SelectedCarrier { get; set; }
    [Reactive] public string Label { get; set; } = string.Empty;
    [Reactive] public decimal Amount { get; set; }
    [Reactive] public DateTime? DueDate { get; set; } = DateTime.Now.Date;
    [Reactive] public List<SelectItemDto> Accounts { get; set; } = new();
    [Reactive] public SelectItemDto? SelectedAccount { get; set; }
    [Reactive] public IReadOnlyList<int> Rates { get; set; } = Array.Empty<int>();
    [Reactive] public int VatRate { get; set; }
    [Reactive] public List<AllocationOption> Allocations { get; set; } = new();
    [Reactive] public AllocationOption? SelectedAllocation { get; set; }
    /// <summary>
    /// HasAllocations and HasError are computed rather than reactive, so code that replaces
    /// Allocations or Error raises their change notifications by hand.
    /// </summary>
    public bool HasAllocations => Allocations.Count > 0;
    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public AdHocDueViewModel(
        ISupplierDueAppService dues,
        ISupplierAppService suppliers,
        IAllocationRegistry allocations,
        IAccountAppService accounts,
        IVatRateService rates,
        AdHocDueContext? context = null)
    {
        _dues = dues; _suppliers = suppliers; _allocations = allocations;
        _accounts = accounts; _rates = rates;
        _presetSupplierId = context?.SupplierId;
        _presetCarrier = context?.Carrier;

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AdHocDueViewModel>());

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        var supplierList = await _suppliers.GetShortSuppliersListAsync();
        Suppliers = supplierList.OrderBy(s => s.Name).ToList();

        var all = await _accounts.GetChartAsync();
        // Only expense accounts become options, ordered by code. Each display name joins code and
        // name and is trimmed, so an empty part leaves no stray space.
        var charges = all.Where(a => a.Type == AccountType.Expense).OrderBy(a => a.Code).ToList();
        Accounts = charges.Select(a => new SelectItemDto
            { Id = a.Id, Name = (a.Code + " " + a.Name).Trim() }).ToList();
        // Default to the parent 60 charge account when present.
        var purchases = charges.FirstOrDefault(a => a.Code == "60") ?? charges.FirstOrDefault();
        // If the chart has no expense accounts, purchases is null, no option matches, and no
        // account is preselected.
        SelectedAccount = Accounts.FirstOrDefault(option => option.Id == purchases?.Id);

        Rates = await _rates.GetRatesOnAsync(DateTime.Now.Date);

        // Apply the presets BEFORE the first allocation load and the selection
        // watcher below, so edits to those start fresh.
        if (_presetSupplierId is { } sid)
            SelectedSupplier = Suppliers.FirstOrDefault(s => s.Id == sid);
        SelectedCarrier = _presetCarrier;
        await LoadAllocationsAsync(SelectedCarrier);
        this.WhenAnyValue(vm => vm.SelectedCarrier).Skip(1)
            .Subscribe(carrier => _ = LoadAllocationsAsync(carrier));
    }

    /// <summary>(Re)loads the carrier's allocations for the optional targeting
    /// picker and pre-picks the previous pick when still valid.</summary>
    private async Task LoadAllocationsAsync(CarrierRef? carrier)
    {
        try
        {
            // With no carrier, or when the search throws, the list is emptied so the optional
            // picker has nothing to show.
            Allocations = carrier is { } c
                ? (await _allocations.SearchAsync(c, string.Empty)).ToList()
                : new List<AllocationOption>();
        }
        catch (Exception)
        {
            Allocations = new List<AllocationOption>();
        }

        // SelectedAllocation still holds the previous pick and is looked up again in the new list
        // by its Allocation value. For example, switching to a carrier that lacks that allocation
        // makes FirstOrDefault return null, which clears the pick.
        var wanted = SelectedAllocation?.Allocation;
        SelectedAllocation = Allocations.FirstOrDefault(option => option.Allocation == wanted);
        this.RaisePropertyChanged(nameof(HasAllocations));
    }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        // Supplier is the only field checked here. Without it, the localized message is shown and
        // the service is never called.
        if (SelectedSupplier == null)
        {
            Error = LanguageLocalizer.Instance["DueAdHocNeedsSupplier"];
            this.RaisePropertyChanged(nameof(HasError));
            return;
        }

        try
        {
            // A cleared DueDate falls back to today. Account and allocation are sent as null when
            // nothing is selected.
            await _dues.CreateAdHocAsync(new CreateAdHocDueDto
            {
                SupplierId = SelectedSupplier.Id,
                Carrier = SelectedCarrier,
                Allocation = SelectedAllocation?.Allocation,
                Label = Label,
                Amount = Amount,
                AccountId = SelectedAccount?.Id,
                VatRate = VatRate,
                DueDate = DueDate ?? DateTime.Now.Date,
            });
            SlidingContentService.Instance.CloseSlidingContent<AdHocDueViewModel>(this);
        }
        catch (Exception exception)
        {
            // On failure the panel stays open with the service's message, so the user can correct
            // the input and confirm again.
            Error = exception.Message;
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
