/*
 * Avalonia control that displays a listing's leases tab, ListingLeasesTabViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingLeasesTab : ReactiveUserControl<ListingLeasesTabViewModel>
{
    public ListingLeasesTab()
    {
        InitializeComponent();
    }
}
