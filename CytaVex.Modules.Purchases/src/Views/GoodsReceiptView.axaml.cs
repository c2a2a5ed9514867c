/*
 * Avalonia view for GoodsReceiptViewModel, built on ReactiveUI's typed user control base.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class GoodsReceiptView : ReactiveUserControl<GoodsReceiptViewModel>
{
    public GoodsReceiptView()
    {
        // Loads the paired AXAML markup, building this control's visual tree.
        InitializeComponent();
    }
}
