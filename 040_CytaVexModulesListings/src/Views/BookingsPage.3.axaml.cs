using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class BookingsPage : ReactiveUserControl<BookingsViewModel>
{
    /// <summary>
    /// Code-behind only loads the XAML; bindings come from BookingsViewModel.
    /// </summary>
    public BookingsPage()
    {
        // Must run before any named control or binding is touched.
        InitializeComponent();
    }
}
