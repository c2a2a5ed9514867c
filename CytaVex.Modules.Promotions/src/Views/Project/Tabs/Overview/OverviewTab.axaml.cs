/*
 * Avalonia view whose ViewModel property is typed to OverviewTabViewModel through
 * ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Overview;

public partial class OverviewTab : ReactiveUserControl<OverviewTabViewModel>
{
    public OverviewTab()
    {
        // Loads the paired markup; named controls exist only after this call.
        InitializeComponent();
    }
}
