/*
 * Code-behind for an Avalonia ReactiveUI control typed to LeaseDetailViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeaseDetailView : ReactiveUserControl<LeaseDetailViewModel>
{
    /// <summary>
    /// Loads the paired XAML layout.
    /// </summary>
    public LeaseDetailView() => InitializeComponent();
}
