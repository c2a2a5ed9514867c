using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Purchases.Views;

public partial class PurchaseOrderOverviewView : ReactiveUserControl<PurchaseOrderOverviewViewModel>
{
    public PurchaseOrderOverviewView()
    {
        // Registering for activation lets an activatable view model activate alongside this view.
        this.WhenActivated(disposables => { });
        AvaloniaXamlLoader.Load(this);
    }
}
