/*
 * Constructs the apartment tab view, loading its markup-defined content through
 * InitializeComponent.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ProjectApartmentTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectApartmentTab()
    {
        InitializeComponent();
    }
}
