/*
 * Code-behind of the treasury tab, bound to ProjectTreasuryTabViewModel, that only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Treasury;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Treasury;

public partial class ProjectTreasuryTab : ReactiveUserControl<ProjectTreasuryTabViewModel>
{
    public ProjectTreasuryTab()
    {
        InitializeComponent();
    }
}
