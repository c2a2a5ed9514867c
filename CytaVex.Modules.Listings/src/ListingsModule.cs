/*
 * Plugs the listings feature into the host. It keeps the base service setup, adds a shared
 * rental-charge UI host, and supplies AI quick actions, three menu entries and one view mapping.
 * The quick actions receive factories instead of service instances. Each factory invocation asks
 * the service provider for a fresh listing service or company mentions service.
 */
using CytaVex.Listings;
using CytaVex.Modularity;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Rentals;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Modules.Listings.Models;
using CytaVex.Modules.Listings.Services;
using CytaVex.Modules.Listings.Views;

namespace CytaVex.Modules.Listings;

public class ListingsModule : FeatureModuleBase
{
    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Calling the base first keeps whatever registrations FeatureModuleBase makes before this
        // module adds its own.
        base.ConfigureServices(services, configuration);

        // Registered as a singleton, so the container hands out the same RentalChargeUiHost
        // instance every time it resolves IRentalChargeUiHost.
        services.AddSingleton<IRentalChargeUiHost, RentalChargeUiHost>();
    }

    /// <summary>
    /// The lambdas are passed unevaluated, so no service is created here. ListingsAiActions decides
    /// when each one is called.
    /// </summary>
    public override IEnumerable<IAiQuickAction> GetAiQuickActions() =>
        ListingsAiActions.Build(
            () => Apps.MVVM.Services.Application.ApplicationServiceProvider
                .CreatePerCallService<IListingAppService>(),
            () => Apps.MVVM.Services.Application.ApplicationServiceProvider
                .CreatePerCallService<CytaVex.Company.ICompanyMentions>());

    /// <summary>
    /// Each entry names its page view model, permission string, category and order value. Bookings
    /// (44) and NightlyDashboard (43) share the Rentals category, while Listings (20) sits under
    /// Projects.
    /// </summary>
    public override IEnumerable<MenuContribution> GetMenuContributions() =>
    [
        new MenuContribution
        {
            PageViewModelType = typeof(ListingsPageViewModel),
            Text = "Listings",
            IconResourceKey = "ListingSellIcon",
            RequiredPermission = "Permissions.Listings.Listings.View",
            Order = 20, Category = "Projects"
        },
        new MenuContribution
        {
            PageViewModelType = typeof(NightlyDashboardViewModel),
            Text = "NightlyDashboard",
            IconResourceKey = "BarChartIcon",
            RequiredPermission = "Permissions.Listings.NightlyDashboard.View",
            Order = 43, Category = "Rentals"
        },
        new MenuContribution
        {
            PageViewModelType = typeof(BookingsViewModel),
            Text = "Bookings",
            IconResourceKey = "ClockIcon",
            RequiredPermission = "Permissions.Listings.Bookings.View",
            Order = 44, Category = "Rentals"
        }
    ];

    /// <summary>
    /// Pairs ListingPieceModel with AddEditListingPieceView as the one view this module registers.
    /// </summary>
    public override IEnumerable<ViewRegistration> GetViewRegistrations() =>
    [
        ViewRegistration.Create<ListingPieceModel, AddEditListingPieceView>()
    ];
}
