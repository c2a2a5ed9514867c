using Avalonia.Controls;

namespace CytaVex.Modules.Listings.Views;

public partial class AddEditListingPiecesPage : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AddEditListingPiecesPage"/> class.
    /// </summary>
    public AddEditListingPiecesPage()
    {
        // Loads the TabControl markup; skipping this call leaves the page empty.
        InitializeComponent();
    }
}
