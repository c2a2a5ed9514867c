/*
 * Code-behind of the dues section, bound to ProjectDuesSectionViewModel, that only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Purchases;

public partial class ProjectDuesSection : ReactiveUserControl<ProjectDuesSectionViewModel>
{
    public ProjectDuesSection()
    {
        InitializeComponent();
    }
}
