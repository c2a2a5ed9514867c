/*
 * Avalonia user control whose constructor builds its visual tree from the paired XAML markup.
 */
using Avalonia.Controls;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingCalendarTab : UserControl
{
    public ListingCalendarTab()
    {
        InitializeComponent();
    }
}
