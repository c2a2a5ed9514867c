/*
 * Avalonia reactive user control whose view model type is ListingsPageViewModel.
 */
namespace CytaVex.Modules.Listings.Views;

public partial class ListingsPage : Avalonia.ReactiveUI.ReactiveUserControl<CytaVex.Modules.Listings.ViewModels.ListingsPageViewModel>
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the paired markup file.
    /// </summary>
    public ListingsPage()
        => InitializeComponent();
}
