/*
 * Avalonia user control whose markup displays a LeasesViewModel.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeasesPage : ReactiveUserControl<LeasesViewModel>
{
    public LeasesPage()
    {
        // Builds the controls declared in this view's markup.
        InitializeComponent();
    }
}
