/*
 * Avalonia control that displays a listing's tab bound to ListingPieceOverviewTabViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingPieceOverviewTab : ReactiveUserControl<ListingPieceOverviewTabViewModel>
{
    public ListingPieceOverviewTab()
    {
        InitializeComponent();
    }
}
