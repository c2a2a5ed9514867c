/*
 * Avalonia view whose ReactiveUI base class types its view model as NightlyDashboardViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views;

public partial class NightlyDashboardPage : ReactiveUserControl<NightlyDashboardViewModel>
{
    /// <summary>
    /// Builds the controls declared in the paired XAML markup.
    /// </summary>
    public NightlyDashboardPage() => InitializeComponent();
}
