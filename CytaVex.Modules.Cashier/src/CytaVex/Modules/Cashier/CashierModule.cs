using CytaVex.Cashiers;
using CytaVex.Modularity;
using CytaVex.Modules.Cashier.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Cashier;

/// <summary>
/// The cash register module: its page in the menu (treasury, beside the treasury position),
/// which Home's alerts also open by name. Its view models, panels and services are registered by
/// the module conventions; its views are found by name. Other modules open an invoice's receipt
/// through <see cref="ICashierUiHost"/>.
/// </summary>
public class CashierModule : FeatureModuleBase
{
    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        base.ConfigureServices(services, configuration);
        services.AddSingleton<ICashierUiHost, CashierUiHost>();
    }

    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        yield return new MenuContribution
        {
            PageViewModelType = typeof(CashierViewModel),
            Text = "Cashier",
            IconResourceKey = "CashierIcon",
            RequiredPermission = "Permissions.Cashiers.Cashiers.View",
            Order = 63,
            Category = "Treasury"
        };
    }
}
