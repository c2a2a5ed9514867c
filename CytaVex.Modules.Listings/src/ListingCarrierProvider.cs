/*
 * Exposes listings from the repository as carriers: it maps ids to display names, searches names
 * for pickers, and checks whether an id exists. Each query starts from the repository's GetAll,
 * runs synchronously through ToList or Any, and is wrapped in an already-completed task. Kind,
 * EntityType and Ref all use "listing", so a ref made by Ref matches the refs in SearchAsync
 * results.
 */
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Listings;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Modules.Listings;

/// <summary>
/// Lets a Work be attached to a Listing. Internal-only (no RequiredPermission).
/// Existence is checked through ExistsAsync.
/// </summary>
public sealed class ListingCarrierProvider : ICarrierProvider
{
    public ListingCarrierProvider(IRepository<Listing, System.Guid> listings)
    {
        this.listings = listings;
    }

    public string Kind => "listing";

    public static CarrierRef Ref(System.Guid listingId) => new("listing", listingId);

    public string KindLabelKey => "WorksOriginListing";

    public string EntityType => "listing";

    public string? RequiredPermission => null;

    public async Task<IReadOnlyDictionary<System.Guid, string>> NamesAsync(IReadOnlyList<System.Guid> ids)
    {
        // Ids with no listing are left out of the result, and a null name becomes an empty string.
        var rows = await Task.FromResult(listings
            .GetAll()
            .Where(listing => ids.Contains(listing.Id))
            .Select(listing => new { listing.Id, listing.Name })
            .ToList());

        return rows.ToDictionary(row => row.Id, row => row.Name ?? string.Empty);
    }

    public async Task<IReadOnlyList<CarrierOption>> SearchAsync(string? term, int take)
    {
        var query = listings.GetAll();

        if (!string.IsNullOrWhiteSpace(term))
        {
            // The term and the names are both lower-cased, so matching ignores case; for example,
            // " Oak " matches "Old Oak Farm".
            var needle = term.Trim().ToLower();
            query = query.Where(listing => listing.Name != null
                && listing.Name.ToLower().Contains(needle));
        }

        // Sorting comes before Take, so a null or blank term returns the first take listings by
        // name.
        var rows = await Task.FromResult(query
            .OrderBy(listing => listing.Name)
            .Take(take)
            .Select(listing => new { listing.Id, listing.Name })
            .ToList());

        return rows
            .Select(row => new CarrierOption(new CarrierRef(Kind, row.Id), row.Name ?? string.Empty, KindLabelKey))
            .ToList();
    }

    public Task<bool> ExistsAsync(System.Guid id)
        => Task.FromResult(listings.GetAll().Any(listing => listing.Id == id));

    private readonly IRepository<Listing, System.Guid> listings;
}
