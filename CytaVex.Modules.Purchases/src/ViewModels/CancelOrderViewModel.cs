/*
 * Backs a sliding panel that cancels one purchase order with a reason the user types. The confirm
 * command sends the order's id and Reason to the order service. On success it closes the panel,
 * passing itself as the result. On failure it shows the exception message in Error. The close
 * command dismisses the panel with a null result.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Linq;

namespace CytaVex.Modules.Purchases.ViewModels;

public class CancelOrderViewModel : ViewModelBase
{
    private readonly IPurchaseOrderAppService _orders;
    private readonly PurchaseOrderDto _order;

    public CancelOrderViewModel(IPurchaseOrderAppService orders, PurchaseOrderDto order)
    {
        _orders = orders;
        _order = order;

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<CancelOrderViewModel>(null));
    }

    /// <summary>
    /// Shows a dash when the order has no number.
    /// </summary>
    public string OrderNumber => _order.Number ?? "—";

    [Reactive]
    public string Reason { get; set; } = string.Empty;

    [Reactive]
    public string Error { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        try
        {
            await _orders.CancelAsync(_order.Id, Reason);
            SlidingContentService.Instance.CloseSlidingContent<CancelOrderViewModel>(this);
        }
        catch (Exception ex)
        {
            Error = ex.Message;
            // HasError is computed from Error and gets no change notification of its own, so it is
            // raised here to refresh bindings.
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
