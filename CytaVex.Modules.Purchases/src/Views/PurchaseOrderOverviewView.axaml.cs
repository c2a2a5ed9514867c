/*
 * Avalonia code-behind for a ReactiveUI user control typed to PurchaseOrderOverviewViewModel,
 * building its layout from paired XAML.
 */
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class PurchaseOrderOverviewView : ReactiveUserControl<PurchaseOrderOverviewViewModel>
{
    public PurchaseOrderOverviewView()
    {
        // Loads the paired XAML markup that builds this control's visual tree.
        InitializeComponent();
    }
}
