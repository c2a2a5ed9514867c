/*
 * Avalonia control typed to ListingOverviewViewModel through ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingOverview : ReactiveUserControl<ListingOverviewViewModel>
{
    /// <summary>
    /// Loads the paired axaml layout, without which nothing renders.
    /// </summary>
    public ListingOverview() => InitializeComponent();
}
