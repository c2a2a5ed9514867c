/*
 * Avalonia view typed to CashierViewModel through ReactiveUserControl; its constructor only loads
 * the paired markup.
 */
using Avalonia.ReactiveUI;
using cytaVex.Modules.Cashier.ViewModels;

namespace cytaVex.Modules.Cashier.Views;

public partial class CashierPage : ReactiveUserControl<CashierViewModel>
{
    public CashierPage()
    {
        InitializeComponent();
    }
}
