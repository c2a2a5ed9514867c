/*
 * Code-behind for the purchases tab view, typed to its view model through ReactiveUserControl.
 */
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Purchases;

public partial class ProjectPurchasesTab : ReactiveUserControl<ProjectPurchasesTabViewModel>
{
    public ProjectPurchasesTab()
    {
        // Loads the paired XAML layout, which must happen before named controls exist.
        InitializeComponent();
    }
}
