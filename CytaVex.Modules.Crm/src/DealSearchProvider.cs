/*
 * Feeds global search with deals. It offers no static entries. It queries the deal service for up
 * to ten matches on the typed term and turns each match into an entry. Selecting that entry opens
 * the deal detail through the entity UI service, under the DealUiProvider.Deal type.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Crm;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm;

/// <summary>Fournisseur de recherche du CRM — les deals s'ouvrent par leur fiche.</summary>
public class DealSearchProvider : ISearchProvider
{
    private readonly IDealAppService _deals;

    public DealSearchProvider(IDealAppService deals)
    {
        _deals = deals;
    }

    public IEnumerable<SearchEntry> GetStaticEntries()
    {
        return [];
    }

    public async Task<IReadOnlyList<SearchEntry>> SearchAsync(string term)
    {
        // Only this single page of at most ten items is used, so any further matches are not
        // listed.
        var deals = (await _deals.GetPagedAsync(new PagedDealRequestDto
        {
            Search = term,
            MaxResultCount = 10
        })).Items;

        // A deal titled "Renewal" with client "North" shows as "Renewal — North"; a blank client
        // name leaves just the title.
        return deals.Select(deal => new SearchEntry
        {
            Text = string.IsNullOrWhiteSpace(deal.ClientName)
                ? deal.Title
                : deal.Title + " — " + deal.ClientName,
            Prefix = "Deal",
            Category = "Deals",
            NavigateAsync = _ =>
                ApplicationServiceProvider.ResolveService<IEntityUi>()
                    .OpenDetailAsync(new EntityRef(DealUiProvider.Deal, deal.Id))
        }).ToList();
    }
}
