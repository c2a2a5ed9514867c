using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

/// <summary>Prepares a listing's publication: photo order and cover, printed sheet, export bundle.</summary>
public partial class ListingPublishView : ReactiveUserControl<ListingPublishViewModel>
{
    public ListingPublishView()
    {
        InitializeComponent();
    }
}
