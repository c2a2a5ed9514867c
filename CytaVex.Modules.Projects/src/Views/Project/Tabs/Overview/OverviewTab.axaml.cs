/*
 * A user control, typed to OverviewTabViewModel through ReactiveUserControl, that only loads its
 * layout from XAML.
 */
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM;
using cytaVex.apps.Views;
using cytaVex.Modules.Projects.ViewModels.Project;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Overview;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Overview;

public partial class OverviewTab : ReactiveUserControl<OverviewTabViewModel>
{
    public OverviewTab()
    {
    
        // Loads the paired XAML markup, so controls it declares exist only after this call.
        InitializeComponent();
    }
}
