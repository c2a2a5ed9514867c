/*
 * Avalonia view typed to CashierOverviewViewModel through ReactiveUserControl; its constructor
 * only builds the controls from the paired markup.
 */
using Avalonia.ReactiveUI;
using cytaVex.Modules.Cashier.ViewModels;

namespace cytaVex.Modules.Cashier.Views;

public partial class CashierOverviewPage : ReactiveUserControl<CashierOverviewViewModel>
{
    public CashierOverviewPage()
    {
        InitializeComponent();
    }
}
