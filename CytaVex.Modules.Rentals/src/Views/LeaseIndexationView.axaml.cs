/*
 * Code-behind of the lease indexation view, bound to LeaseIndexationViewModel, that only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeaseIndexationView : ReactiveUserControl<LeaseIndexationViewModel>
{
    public LeaseIndexationView()
    {
        InitializeComponent();
    }
}
