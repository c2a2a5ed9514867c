/*
 * Avalonia view for a project's parking tab, typed to the overview tab view model; the constructor
 * loads its markup and registers an empty activation handler.
 */
using Avalonia.Controls.Shapes;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Overview;
using Avalonia.Platform;
using System.ComponentModel.Design;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.apps.MVVM.ViewModels.Providers;
using cytaVex.Persons;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ProjectParkingTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectParkingTab()
    {
        // Loads the control's XAML markup, which Avalonia requires before named controls exist.
        InitializeComponent();

        // WhenActivated runs its block on each activation and disposes registered subscriptions on
        // deactivation.
        this.WhenActivated(_ =>
        {
        });
    }
}
