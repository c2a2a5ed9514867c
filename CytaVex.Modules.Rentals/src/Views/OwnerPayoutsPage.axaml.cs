using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

/// <summary>The owners' balances over a period, with the payout and the statement of each.</summary>
public partial class OwnerPayoutsPage : ReactiveUserControl<OwnerPayoutsViewModel>
{
    public OwnerPayoutsPage()
    {
        InitializeComponent();
    }
}
