using Avalonia.Controls;

namespace CytaVex.Modules.Listings.Views;

/// <summary>The editor of one room of a listing (<see cref="Models.ListingPieceModel"/>).</summary>
public partial class AddEditListingPieceView : UserControl
{
    public AddEditListingPieceView()
    {
        InitializeComponent();
    }
}
