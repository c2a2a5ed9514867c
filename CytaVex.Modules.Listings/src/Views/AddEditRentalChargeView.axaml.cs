/*
 * Avalonia control that displays the charge editor slide-in, AddEditRentalChargeViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class AddEditRentalChargeView : ReactiveUserControl<AddEditRentalChargeViewModel>
{
    public AddEditRentalChargeView()
    {
        InitializeComponent();
    }
}
