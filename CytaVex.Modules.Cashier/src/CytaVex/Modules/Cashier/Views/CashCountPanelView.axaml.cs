/*
 * Avalonia view whose ViewModel property is typed as CashCountPanelViewModel.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Cashier.ViewModels;

namespace CytaVex.Modules.Cashier.Views;

public partial class CashCountPanelView : ReactiveUserControl<CashCountPanelViewModel>
{
    public CashCountPanelView()
    {
        // Loads the paired markup and builds its controls.
        InitializeComponent();
    }
}
