/*
 * View model for a slide-in that links a purchase order to one allocation option. Construction
 * stores the services and order, builds the commands and starts the lazy load. OnLoadAsync fills
 * Allocations with options found for the order's carrier and preselects the one the order already
 * has. ConfirmAsync then sends the selected allocation, or null, to the purchase order service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Allocations;
using CytaVex.Carriers;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Slide-in : liaison d'un bon de commande à une ligne d'affectation d'un
/// droit existant — liaison ultérieure. Les suggestions viennent
/// de <see cref="IAllocationRegistry"/>.
/// </summary>
public class AllocateOrderViewModel : LazyLoadedViewModelBase
{
    private readonly IPurchaseOrderAppService _orders;
    private readonly IAllocationRegistry _allocations;
    private readonly PurchaseOrderDto _order;

    public AllocateOrderViewModel(IPurchaseOrderAppService orders, IAllocationRegistry allocations, PurchaseOrderDto order)
    {
        _orders = orders;
        _allocations = allocations;
        _order = order;

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        ClearCommand = ReactiveCommand.Create(() => { SelectedAllocation = null; });
        CloseCommand = ReactiveCommand.Create(() => { SlidingContentService.Instance.CloseSlidingContent<AllocateOrderViewModel>(null); });

        // Loading starts only after the commands exist, so the view can bind to them while
        // OnLoadAsync runs.
        BeginLoading();
    }

    public string OrderNumber => _order.Number ?? "—";
    public string Subject => _order.Subject;

    [Reactive]
    public List<AllocationOption> Allocations { get; set; } = new();

    [Reactive]
    public AllocationOption? SelectedAllocation { get; set; }

    public bool HasAllocations => Allocations.Count > 0;

    [Reactive]
    public string Error { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        ClearLoadError();
        try
        {
            var carrier = CarrierRef.Of(_order.CarrierType, _order.CarrierId);
            // If no carrier reference can be built from the order's carrier type and id, the
            // method returns early, so Allocations stays empty and nothing is selected.
            if (carrier is null) return;

            var options = await _allocations.SearchAsync(carrier.Value, null, 50);
            Allocations = options.ToList();
            // The option whose Allocation equals the order's current allocation is preselected. If
            // none matches, SelectedAllocation is null.
            SelectedAllocation = Allocations.FirstOrDefault(o => o.Allocation == _order.Allocation);
            // HasAllocations is computed rather than reactive, so the view learns of the new list
            // only through this explicit notification.
            this.RaisePropertyChanged(nameof(HasAllocations));
        }
        catch (System.Exception ex)
        {
            // The exception message is used as a localization key.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        try
        {
            // When no option is selected, for example after ClearCommand, null is passed as the
            // allocation.
            await _orders.SetAllocationAsync(_order.Id, SelectedAllocation?.Allocation);
            // The slide-in closes only after the save succeeds. On failure it stays open and Error
            // holds the localized message.
            SlidingContentService.Instance.CloseSlidingContent<AllocateOrderViewModel>(this);
        }
        catch (System.Exception ex) { Error = LanguageLocalizer.Instance[ex.Message]; }
    }
}
