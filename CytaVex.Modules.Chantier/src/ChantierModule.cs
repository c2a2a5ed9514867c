/*
 * Registers the construction-site feature with the host. One IConstructionUiHost instance goes
 * into the container, five menu pages are contributed under a single category, and one progress
 * widget is added to the dashboard. Each contribution names the permission string that goes with
 * it, so the pages and the widget are declared here and built elsewhere from their view-model
 * types.
 */
using CytaVex.Chantier;
using CytaVex.Modularity;
using CytaVex.Modules.Chantier.Services;
using CytaVex.Modules.Chantier.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Chantier;

/// <summary>
/// Adds the construction-site pages to the menu, the progress widget to the dashboard, and the
/// works host that other modules (listings, programmes) reach through IConstructionUiHost.
/// </summary>
public class ChantierModule : FeatureModuleBase
{
    /// <summary>
    /// All five menu entries carry this one category string.
    /// </summary>
    private const string Category = "Chantier";

    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // The base registrations still run, and the host is added after them.
        base.ConfigureServices(services, configuration);
        // As a singleton, every module that resolves IConstructionUiHost from this container gets
        // the same ConstructionUiHost instance.
        services.AddSingleton<IConstructionUiHost, ConstructionUiHost>();
    }

    /// <summary>
    /// All five entries share Order 53, so Order alone does not rank them against one another.
    /// </summary>
    public override IEnumerable<MenuContribution> GetMenuContributions() =>
    [
        new MenuContribution { PageViewModelType = typeof(ConstructionSitesViewModel), Text = "ConstructionSites", IconResourceKey = "BuildingIcon", RequiredPermission = "Permissions.Chantier.ConstructionSites.View", Order = 53, Category = Category },
        new MenuContribution { PageViewModelType = typeof(ConstructionTasksViewModel), Text = "ConstructionTasks", IconResourceKey = "ListTreeIcon", RequiredPermission = "Permissions.Chantier.ConstructionTasks.View", Order = 53, Category = Category },
        new MenuContribution { PageViewModelType = typeof(SiteJournalViewModel), Text = "SiteJournal", IconResourceKey = "NotebookIcon", RequiredPermission = "Permissions.Chantier.SiteJournal.View", Order = 53, Category = Category },
        new MenuContribution { PageViewModelType = typeof(SiteStockViewModel), Text = "SiteStock", IconResourceKey = "SuitCaseIcon", RequiredPermission = "Permissions.Chantier.SiteStock.View", Order = 53, Category = Category },
        new MenuContribution { PageViewModelType = typeof(TimeSheetViewModel), Text = "TimeSheet", IconResourceKey = "ClockIcon", RequiredPermission = "Permissions.Chantier.TimeSheet.View", Order = 53, Category = Category }
    ];

    /// <summary>
    /// The widget uses the sites' view permission, the same one as the ConstructionSites page.
    /// </summary>
    public override IEnumerable<DashboardContribution> GetDashboardContributions() =>
    [
        new DashboardContribution { WidgetViewModelType = typeof(ConstructionProgressWidgetViewModel), Order = 40, RequiredPermission = "Permissions.Chantier.ConstructionSites.View" }
    ];
}
