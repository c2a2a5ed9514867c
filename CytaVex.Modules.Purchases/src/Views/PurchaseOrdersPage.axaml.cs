using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Bons de commande — DataGrid + ListPageShell.
/// </summary>
public partial class PurchaseOrdersPage : ReactiveUserControl<PurchaseOrdersViewModel>
{
    public PurchaseOrdersPage()
    {
        // Row-action bindings cast this control's DataContext to PurchaseOrdersViewModel.
        InitializeComponent();
    }
}
