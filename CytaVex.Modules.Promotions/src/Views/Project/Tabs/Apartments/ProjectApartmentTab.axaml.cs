/*
 * Avalonia view typed to OverviewTabViewModel; it loads its markup and registers an empty
 * activation block.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ProjectApartmentTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectApartmentTab()
    {
        InitializeComponent();
        // Calling WhenActivated, even with an empty body, ties this view into ReactiveUI's
        // activation lifecycle.
        this.WhenActivated(disposables => { });
    }
}
