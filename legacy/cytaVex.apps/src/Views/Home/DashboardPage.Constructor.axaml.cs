/*
 * Defines the dashboard view's constructor; ReactiveUserControl ties the view to
 * DashboardViewModel.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.apps.ViewModels.Home;

namespace cytaVex.apps.Views.Home;

public partial class DashboardPage : ReactiveUserControl<DashboardViewModel>
{
    public DashboardPage()
    {
        // Builds the controls declared in the page's XAML markup.
        InitializeComponent();
    }
}
