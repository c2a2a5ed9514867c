/*
 * Code-behind of the orders section, bound to ProjectOrdersSectionViewModel, that only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Purchases;

public partial class ProjectOrdersSection : ReactiveUserControl<ProjectOrdersSectionViewModel>
{
    public ProjectOrdersSection()
    {
        InitializeComponent();
    }
}
