/*
 * Avalonia view for cancelling an order, typed to CancelOrderViewModel for ReactiveUI bindings.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class CancelOrderView : ReactiveUserControl<CancelOrderViewModel>
{
    public CancelOrderView()
    {
        // Loads the paired XAML markup, so named controls exist only after this call.
        InitializeComponent();
    }
}
