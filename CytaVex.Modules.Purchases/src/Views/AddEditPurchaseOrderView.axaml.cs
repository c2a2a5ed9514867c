/*
 * Avalonia view typed to AddEditPurchaseOrderViewModel through ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class AddEditPurchaseOrderView : ReactiveUserControl<AddEditPurchaseOrderViewModel>
{
    public AddEditPurchaseOrderView()
    {
        // Loads the paired XAML layout before any control is used.
        InitializeComponent();
    }
}
