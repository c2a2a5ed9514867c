/*
 * Turns a search-palette term into listing entries by asking the listing service for the first ten
 * results filtered by that term. Each entry's navigate action opens the listing's detail through
 * the entity UI service, using the "listing" key that ListingUiProvider declares.
 */
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modularity;

namespace CytaVex.Modules.Listings;

/// <summary>
/// Recherche les annonces pour la palette de recherche.
/// La recherche passe côté serveur (PagedListingsDto.Search).
/// </summary>
public class ListingSearchProvider : ISearchProvider
{
    private readonly IListingAppService _listings;

    public ListingSearchProvider(IListingAppService listings)
    {
        _listings = listings;
    }

    public IEnumerable<SearchEntry> GetStaticEntries() => [];

    public async Task<IReadOnlyList<SearchEntry>> SearchAsync(string term)
    {
        // Only the first page of ten is requested, so the palette cannot reach matches beyond
        // those ten.
        var page = await _listings.GetAllListingsWithNoIncludeAsync(new PagedListingsDto
        {
            Search = term,
            MaxResultCount = 10,
            SkipCount = 0
        });

        // Example: Name "Loft" with City "Lyon" gives "Loft — Lyon". A null, empty or whitespace
        // city gives just "Loft".
        return page.Items.Select(listing => new SearchEntry
        {
            Text = string.IsNullOrWhiteSpace(listing.City)
                ? listing.Name
                : $"{listing.Name} — {listing.City}",
            Prefix = "Listing",
            Category = "Listings",
            NavigateAsync = _ =>
            {
                // The service is resolved inside the lambda, so the lookup runs on each navigation
                // rather than when the results are built.
                var ui = Apps.MVVM.Services.Application.ApplicationServiceProvider
                    .ResolveService<IEntityUi>();
                return ui.OpenDetailAsync(new EntityRef(ListingUiProvider.Listing, listing.Id));
            }
        }).ToList();
    }
}
