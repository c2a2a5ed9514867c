/*
 * Avalonia control that displays a listing's works tab, ListingWorksTabViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingWorksTab : ReactiveUserControl<ListingWorksTabViewModel>
{
    public ListingWorksTab()
    {
        InitializeComponent();
    }
}
