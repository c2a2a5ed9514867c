/*
 * Avalonia user control whose ViewModel property is typed to EvaluateSupplierViewModel through
 * ReactiveUI.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class EvaluateSupplierView : ReactiveUserControl<EvaluateSupplierViewModel>
{
    public EvaluateSupplierView()
    {
        // Loads the paired XAML layout, so its controls exist only after this call.
        this.InitializeComponent();
    }
}
