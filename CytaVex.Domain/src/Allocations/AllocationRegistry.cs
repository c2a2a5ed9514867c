/*
 * Keeps one allocation provider per kind and routes each request to the right provider: names are
 * resolved in one batch per kind, searches are merged across all providers, and membership checks
 * go to the provider for the reference's kind. Keys are stored through AllocationRef.Normalize in
 * a case-insensitive dictionary, so any casing of a kind finds the same provider.
 */
using CytaVex.Carriers;

namespace CytaVex.Allocations;

/// <summary>
/// Standard <see cref="IAllocationRegistry"/>: the set of
/// allocation-object kinds an application understands, each backed by an
/// <see cref="IAllocationProvider"/>. Kinds are matched case-insensitively.
/// </summary>
public sealed class AllocationRegistry : IAllocationRegistry
{
    private readonly Dictionary<string, IAllocationProvider> _providers;

    public AllocationRegistry(IEnumerable<IAllocationProvider> providers)
    {
        _providers = new Dictionary<string, IAllocationProvider>(StringComparer.OrdinalIgnoreCase);
        // When two providers report the same kind, the later one in the sequence replaces the
        // earlier.
        foreach (var provider in providers)
            _providers[AllocationRef.Normalize(provider.Kind)] = provider;
    }

    public IReadOnlyList<string> Kinds =>
        _providers.Keys.OrderBy(kind => kind).ToList();

    public bool Knows(string kind) =>
        !string.IsNullOrWhiteSpace(kind) && _providers.ContainsKey(AllocationRef.Normalize(kind));

    public string KindLabelKeyOf(string kind) =>
        _providers.TryGetValue(AllocationRef.Normalize(kind ?? string.Empty), out var provider)
            ? provider.KindLabelKey
            : kind ?? string.Empty;

    public async Task<IReadOnlyDictionary<AllocationRef, string>> NamesAsync(
        IReadOnlyList<AllocationRef> allocations)
    {
        var names = new Dictionary<AllocationRef, string>();
        if (allocations.Count == 0)
            return names;

        // Each kind's ids are deduplicated so its provider is asked once per id; for example, refs
        // (a,1), (a,1), (a,2) send ids [1,2]. A name that comes back missing or blank also falls
        // back to the kind string.
        foreach (var group in allocations.GroupBy(allocation => allocation.Kind))
        {
            var ids = group.Select(allocation => allocation.Id).Distinct().ToList();
            if (!_providers.TryGetValue(group.Key, out var provider))
            {
                // Unknown kind: the raw kind stands in for the name.
                foreach (var allocation in group)
                    names[allocation] = group.Key;
                continue;
            }

            var resolved = await provider.NamesAsync(ids);
            foreach (var allocation in group)
            {
                names[allocation] = resolved.TryGetValue(allocation.Id, out var name) && !string.IsNullOrWhiteSpace(name)
                    ? name
                    : group.Key;
            }
        }
        return names;
    }

    /// <summary>
    /// Every provider is asked for up to take options, in dictionary order, and the merged list is
    /// cut to take, so later providers may add nothing once earlier ones fill it.
    /// </summary>
    public async Task<IReadOnlyList<AllocationOption>> SearchAsync(CarrierRef carrier, string term, int take = 50)
    {
        var options = new List<AllocationOption>();
        foreach (var provider in _providers.Values)
            options.AddRange(await provider.SearchAsync(carrier, term, take));
        return options.Take(take).ToList();
    }

    /// <summary>
    /// A reference whose kind has no provider counts as belonging; otherwise the provider decides.
    /// </summary>
    public async Task<bool> BelongsToAsync(AllocationRef allocation, CarrierRef carrier) =>
        !_providers.TryGetValue(allocation.Kind, out var provider)
        || await provider.BelongsToAsync(allocation.Id, carrier);
}
