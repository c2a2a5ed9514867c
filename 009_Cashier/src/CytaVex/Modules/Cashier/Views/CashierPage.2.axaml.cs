using Avalonia.ReactiveUI;
using CytaVex.Modules.Cashier.ViewModels;

namespace CytaVex.Modules.Cashier.Views;

public partial class CashierPage : ReactiveUserControl<CashierViewModel>
{
    public CashierPage()
    {
        // Builds the grid from markup; its bindings resolve once the view model is assigned.
        InitializeComponent();
    }
}
