/*
 * Avalonia view for price requests, bound to PriceRequestsViewModel through ReactiveUserControl.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class PriceRequestsPage : ReactiveUserControl<PriceRequestsViewModel>
{
    public PriceRequestsPage()
    {
        // Loads the paired markup; controls it declares exist only after this call.
        InitializeComponent();
    }
}
