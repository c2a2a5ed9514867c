/*
 * Builds the page for adding a cashier, typed to AddCashierViewModel through ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using cytaVex.Modules.Cashier.ViewModels;

namespace cytaVex.Modules.Cashier.Views;

public partial class AddCashierPage : ReactiveUserControl<AddCashierViewModel>
{
    public AddCashierPage()
    {
        // Loads the paired AXAML markup; without this call the page has no child controls.
        InitializeComponent();
    }
}
