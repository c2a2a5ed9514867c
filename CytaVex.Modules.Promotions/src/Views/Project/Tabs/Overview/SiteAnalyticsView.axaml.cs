/*
 * Avalonia user control whose markup is loaded at construction and whose ViewModel property is
 * typed to SiteAnalyticsViewModel.
 */
namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Overview;

using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

public partial class SiteAnalyticsView : ReactiveUserControl<SiteAnalyticsViewModel>
{
    public SiteAnalyticsView()
    {
        // Loads the paired XAML markup; named controls from it are unset until this runs.
        InitializeComponent();
    }
}
