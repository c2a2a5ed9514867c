/*
 * Avalonia view for the cashier overview, typed to its CashierOverviewViewModel.
 */
using CytaVex.Modules.Cashier.ViewModels;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Cashier.Views;

public partial class CashierOverviewPage : ReactiveUserControl<CashierOverviewViewModel>
{
    public CashierOverviewPage()
    {
        // Builds the controls declared in the paired markup.
        InitializeComponent();
    }
}
