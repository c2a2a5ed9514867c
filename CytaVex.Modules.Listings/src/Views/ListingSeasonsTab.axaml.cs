/*
 * Avalonia control that displays a listing's seasons tab, ListingSeasonsTabViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class ListingSeasonsTab : ReactiveUserControl<ListingSeasonsTabViewModel>
{
    public ListingSeasonsTab()
    {
        InitializeComponent();
    }
}
