/*
 * Avalonia control bound to AddEditSeasonViewModel, the season add and edit form.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class AddEditSeasonView : ReactiveUserControl<AddEditSeasonViewModel>
{
    public AddEditSeasonView()
    {
        InitializeComponent();
    }
}
