/*
 * Holds the purchase-order list's bindable state: the current page of rows, whether that page has
 * any, the search text, the chosen status filter, and the commands the view invokes. Setting a
 * reactive property notifies the view and the constructor's subscriptions, so a new filter or
 * search value triggers a reload. StatusOptions and every command are assigned once, in the
 * constructor.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

// The page's reactive state and its commands.
public partial class PurchaseOrdersViewModel
{
    /// <summary>
    /// Each load replaces the whole collection instead of editing it in place, so the view follows
    /// the property's change notification; null! holds only until the constructor sets it.
    /// </summary>
    [Reactive] public System.Collections.ObjectModel.ObservableCollection<PurchaseOrderRow> Orders { get; set; } = null!;
    [Reactive] public bool HasOrders { get; set; }
    [Reactive] public string? SearchText { get; set; }
    public System.Collections.Generic.List<StatusOption> StatusOptions { get; }
    /// <summary>
    /// Null means nothing is chosen yet; an option whose Value is null means all statuses, and the
    /// request then carries no status.
    /// </summary>
    [Reactive] public StatusOption? StatusFilter { get; set; }

    // The interaction surface: the list, its filters, and what each row can be asked
    // to do, each declared by the row's state.
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> NewCommand { get; }
    public ReactiveCommand<Unit, Unit> NewFromDocumentCommand { get; }
    public ReactiveCommand<object?, Unit> OpenCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> EditCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> AmendCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> SendCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> DeleteCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> PrintCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> CancelOrderCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> AllocateCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> OpenSituationsCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> EvaluateCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> OpenSupplierCommand { get; }
    public ReactiveCommand<PurchaseOrderRow, Unit> OpenProjectCommand { get; }
}
