/*
 * Avalonia control code-behind typed to OverviewTabViewModel that loads its markup and joins
 * ReactiveUI activation.
 */
using Avalonia.ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Overview;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ProjectApartmentTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectApartmentTab()
    {
        InitializeComponent();
        // The empty activation block still hooks this view into ReactiveUI's activation, though it
        // disposes nothing.
        this.WhenActivated(disposables => { });
    }
}
