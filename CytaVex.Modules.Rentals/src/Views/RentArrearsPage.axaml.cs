/*
 * Avalonia ReactiveUI user control whose ViewModel property is typed as RentArrearsViewModel.
 */
using Avalonia.ReactiveUI;

using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class RentArrearsPage : ReactiveUserControl<RentArrearsViewModel>
{
    public RentArrearsPage()
    {
        // Loads the paired AXAML markup into this control.
        InitializeComponent();
    }
}
