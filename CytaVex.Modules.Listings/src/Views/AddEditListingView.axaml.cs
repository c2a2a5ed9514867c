/*
 * Avalonia control that displays the listing editor, bound to AddEditListingViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

/// <summary>The listing editor (<see cref="AddEditListingViewModel"/>).</summary>
public partial class AddEditListingView : ReactiveUserControl<AddEditListingViewModel>
{
    public AddEditListingView()
    {
        InitializeComponent();
    }
}
