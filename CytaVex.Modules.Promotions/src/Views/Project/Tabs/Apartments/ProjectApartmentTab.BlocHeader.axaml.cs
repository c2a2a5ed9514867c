/*
 * Code-behind for a reactive control typed to the overview tab view model; its constructor only
 * loads its XAML.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ProjectApartmentTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectApartmentTab() => AvaloniaXamlLoader.Load(this);
}
