/*
 * Avalonia user control typed to AddEditLeaseViewModel so ReactiveUI can bind it.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class AddEditLeaseView : ReactiveUserControl<AddEditLeaseViewModel>
{
    public AddEditLeaseView()
    {
        // Loads the controls declared in the paired XAML markup.
        InitializeComponent();
    }
}
