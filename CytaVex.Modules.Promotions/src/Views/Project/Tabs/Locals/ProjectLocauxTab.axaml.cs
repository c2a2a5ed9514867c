/*
 * Avalonia user control typed to OverviewTabViewModel that loads its markup and registers a
 * ReactiveUI activation callback.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Locals
{
    public partial class ProjectLocauxTab : ReactiveUserControl<OverviewTabViewModel>
    {
        public ProjectLocauxTab()
        {
            // Builds the controls from the paired markup.
            InitializeComponent();
            
            this.WhenActivated(disposables => { });
        }
    }
}
