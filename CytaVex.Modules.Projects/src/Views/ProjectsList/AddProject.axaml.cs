/*
 * Code-behind for a reactive user control bound to AddProjectViewModel; it loads its markup and
 * closes its sliding panel when a routed event fires.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.Interactivity;
using cytaVex.apps.MVVM.Services.Data;
using ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;

namespace cytaVex.Modules.Projects.Views.ProjectsList
{
    public partial class AddProject : ReactiveUserControl<AddProjectViewModel>
    {
        public AddProject()
        {
            InitializeComponent();
        }

        private void CloseWindow(object? sender, RoutedEventArgs e)
        {
            // The panel to close is picked by the view-model type, not by this instance.
            SlidingContentService.Instance.CloseSlidingContent<AddProjectViewModel>(null);
        }
    }
}
