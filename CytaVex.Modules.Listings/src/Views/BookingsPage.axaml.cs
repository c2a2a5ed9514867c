/*
 * Avalonia view for bookings, typed to BookingsViewModel through its ReactiveUserControl base.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class BookingsPage : ReactiveUserControl<BookingsViewModel>
{
    public BookingsPage()
    {
        // Loads the paired markup, so its controls exist only after this call.
        InitializeComponent();
    }
}
