/*
 * Supplies supplier results to the application search. There are no static entries, and each query
 * asks the supplier service for up to 10 matches, turning each into a "Suppliers" entry. An
 * entry's navigation callback reloads the supplier by id when the user picks it, then pushes a
 * SupplierOverviewViewModel onto the host's router.
 */
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modularity;
using CytaVex.Suppliers;
using ReactiveUI;

namespace CytaVex.Apps.Module.Suppliers;

public class SupplierSearchProvider : ISearchProvider
{
    private readonly ISupplierAppService _supplierAppService;

    public SupplierSearchProvider(ISupplierAppService supplierAppService)
    {
        _supplierAppService = supplierAppService;
    }

    /// <summary>Aucune entrée statique : seule la recherche dynamique fournit des résultats.</summary>
    public IEnumerable<SearchEntry> GetStaticEntries() => [];

    public async Task<System.Collections.Generic.IReadOnlyList<SearchEntry>> SearchAsync(string term)
    {
        // The second argument caps the result count at 10.
        var suppliers = await _supplierAppService.GetSuppliersBySearchAsync(term, 10);
        return suppliers.Select(supplier => new SearchEntry
        {
            Text = supplier.CompanyName!,
            Prefix = "Supplier",
            Category = "Suppliers",
            NavigateAsync = async navigation =>
            {
                // The supplier is reloaded at navigation time, so one that can no longer be found
                // simply produces no navigation.
                var entity = await _supplierAppService.GetByIdAsync(supplier.Id);
                if (entity is not null)
                {
                    // The host must implement IScreen; otherwise this cast throws
                    // InvalidCastException.
                    var host = (IScreen)navigation.Host;
                    await host.Router.Navigate.Execute(
                        (IRoutableViewModel)ApplicationServiceProvider.CreateInstance(typeof(SupplierOverviewViewModel), entity, host));
                }
            }
        }).ToList();
    }
}
