/*
 * Supplies the dashboard with two widget contributions, each naming a widget view model type, a
 * sort order and a minimum height.
 */
using CytaVex.Modularity;
using CytaVex.Modules.Home.ViewModels;

namespace CytaVex.Modules.Home;

public class HomeModule : FeatureModuleBase
{
    public override IEnumerable<DashboardContribution> GetDashboardContributions()
    {
        // Because the method is an iterator, every enumeration builds new contribution objects
        // rather than reusing earlier ones.
        yield return new DashboardContribution
        {
            WidgetViewModelType = typeof(OverviewWidgetViewModel),
            Order = 0,
            MinHeight = 640
        };
        yield return new DashboardContribution
        {
            WidgetViewModelType = typeof(AlertsWidgetViewModel),
            Order = 5,
            MinHeight = 300
        };
    }
}
