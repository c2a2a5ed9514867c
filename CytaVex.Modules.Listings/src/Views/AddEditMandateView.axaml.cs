/*
 * Avalonia control that displays the mandate editor slide-in, AddEditMandateViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class AddEditMandateView : ReactiveUserControl<AddEditMandateViewModel>
{
    public AddEditMandateView()
    {
        InitializeComponent();
    }
}
