/*
 * Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingMandateTab : UserControl
{
    /// <summary>
    /// InitializeComponent builds the markup's controls when the tab is constructed.
    /// </summary>
    public ListingMandateTab() => InitializeComponent();
}
