/*
 * Avalonia user control that loads its XAML layout and uses an OverviewTabViewModel as its
 * ReactiveUI view model.
 */
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia;
using ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Flats;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Overview;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Clients;

public partial class ProjectClientTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectClientTab()
    {
        InitializeComponent();
        // The empty activation block hooks the control into ReactiveUI activation but subscribes
        // nothing.
        this.WhenActivated(disposables => { });
    }
}
