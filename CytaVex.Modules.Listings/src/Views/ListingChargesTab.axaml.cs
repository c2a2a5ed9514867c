/*
 * Avalonia code-behind for a reactive control typed to ListingChargesTabViewModel; the constructor
 * just calls InitializeComponent to load its XAML.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingChargesTab : ReactiveUserControl<ListingChargesTabViewModel>
{
    public ListingChargesTab()
    {
        InitializeComponent();
    }
}
