/*
 * Avalonia reactive user control typed to OverviewTabViewModel; it loads its markup, then joins
 * ReactiveUI's activation cycle.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Interactivity;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings;

public partial class ProjectParkingTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectParkingTab()
    {
        // Loads the markup, so it must run before any code reaches named controls.
        InitializeComponent();

        // Anything added to disposables here is disposed when the view deactivates.
        this.WhenActivated(disposables =>
        {
        });
    }
}
