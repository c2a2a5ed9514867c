/*
 * Reactive Avalonia user control for an ApartmentViewModel that only loads its markup when
 * constructed.
 */
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Behaviors;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
    public ApartmentView()
    {
        // Builds the child controls declared in the paired axaml markup.
        InitializeComponent();
    }
}
