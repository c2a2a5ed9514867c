/*
 * Avalonia control that displays a listing's sale tab, ListingSaleTabViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingSaleTab : ReactiveUserControl<ListingSaleTabViewModel>
{
    public ListingSaleTab()
    {
        InitializeComponent();
    }
}
