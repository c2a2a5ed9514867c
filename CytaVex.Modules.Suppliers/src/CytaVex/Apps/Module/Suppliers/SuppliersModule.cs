using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modularity;
using CytaVex.Suppliers;

namespace CytaVex.Apps.Module.Suppliers;

/// <summary>
/// The suppliers module: the supplier list in the menu and the assistant's supplier tool. The
/// record (SupplierUiProvider), Ctrl+K search (SupplierSearchProvider) and the view models are
/// registered by the module conventions.
/// </summary>
public class SuppliersModule : FeatureModuleBase
{
    public override AiToolDomain AiDomain => new("fournisseurs", "fiches fournisseurs et proposition de fournisseur");

    public override IEnumerable<IAiTool> GetAiTools() =>
        SuppliersAiTools.Build(() => ApplicationServiceProvider.CreatePerCallService<ISupplierAppService>());

    public override IEnumerable<MenuContribution> GetMenuContributions() =>
    [
        new MenuContribution
        {
            PageViewModelType = typeof(SupplierListViewModel),
            Text = "Suppliers",
            IconResourceKey = "SuitCaseIcon",
            RequiredPermission = "Permissions.Suppliers.Suppliers.View",
            Order = 46,
            Category = "Purchases"
        }
    ];
}
