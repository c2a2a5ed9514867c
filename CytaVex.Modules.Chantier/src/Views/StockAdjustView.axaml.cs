/*
 * Avalonia code-behind whose ReactiveUserControl base types the view's ViewModel property as
 * StockAdjustViewModel.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Chantier.Views;

public partial class StockAdjustView : ReactiveUserControl<StockAdjustViewModel>
{
    public StockAdjustView()
    {
        // Loads the paired AXAML markup so its controls exist.
        InitializeComponent();
    }
}
