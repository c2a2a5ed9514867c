/*
 * Avalonia view for ListingActivityTabViewModel; its layout is defined in the paired AXAML markup.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingActivityTab : ReactiveUserControl<ListingActivityTabViewModel>
{
    public ListingActivityTab()
    {
        // Loads the AXAML markup, so the declared controls exist only after this call.
        InitializeComponent();
    }
}
