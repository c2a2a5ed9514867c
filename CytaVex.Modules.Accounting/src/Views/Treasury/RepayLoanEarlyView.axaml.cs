/*
 * Code-behind of the early-repayment side panel, typed to RepayLoanEarlyViewModel; the paired
 * markup holds the whole layout.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views.Treasury;

/// <summary>The side panel of <see cref="RepayLoanEarlyViewModel"/>.</summary>
public partial class RepayLoanEarlyView : ReactiveUserControl<RepayLoanEarlyViewModel>
{
    public RepayLoanEarlyView()
    {
        InitializeComponent();
    }
}
