/*
 * Avalonia view for AddEditBookingViewModel, with a typed ViewModel property through ReactiveUI.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class AddEditBookingView : ReactiveUserControl<AddEditBookingViewModel>
{
    /// <summary>
    /// Loads the paired XAML markup.
    /// </summary>
    public AddEditBookingView() => InitializeComponent();
}
