/*
 * Routes carrier lookups to the provider registered for each kind, keyed by normalized kind and
 * ignoring case. Batch naming groups carriers by kind and asks each provider once for its distinct
 * ids. Unknown kinds or blank names fall back to the kind text. Search fans out over the requested
 * kinds and merges the results. The provider map is filled in the constructor and only read
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Carriers;

/// <summary>
/// Default registry: receives <see cref="ICarrierProvider"/> through DI and aggregates the response.
/// Several modules may register providers at the same time; a kind without a provider
/// falls back to its kind text.
/// </summary>
public sealed class CarrierRegistry : ICarrierRegistry
{
    private readonly Dictionary<string, ICarrierProvider> _providers;

    public CarrierRegistry(IEnumerable<ICarrierProvider> providers)
    {
        _providers = new Dictionary<string, ICarrierProvider>(System.StringComparer.OrdinalIgnoreCase);
        // When two providers normalize to the same kind, the later one in the sequence replaces
        // the earlier.
        foreach (var provider in providers)
            _providers[CarrierRef.Normalize(provider.Kind)] = provider;
    }

    public IReadOnlyList<string> Kinds => _providers.Keys.OrderBy(kind => kind).ToList();

    public bool Knows(string? kind) =>
        !string.IsNullOrWhiteSpace(kind) && _providers.ContainsKey(CarrierRef.Normalize(kind));

    /// <summary>
    /// A null kind is looked up as the empty string, and an unknown kind yields null.
    /// </summary>
    public string? EntityTypeOf(string? kind) =>
        _providers.TryGetValue(CarrierRef.Normalize(kind ?? string.Empty), out var provider)
            ? provider.EntityType
            : null;

    public string? KindFor(string? entityType)
    {
        if (string.IsNullOrWhiteSpace(entityType))
            return null;
        // Several providers may back the same entity type —
        // the lookup is deterministic, lowest kind first.
        return _providers.Values
            .Where(provider => string.Equals(provider.EntityType, entityType, System.StringComparison.OrdinalIgnoreCase))
            .Select(provider => provider.Kind)
            .OrderBy(kind => kind, System.StringComparer.Ordinal)
            .FirstOrDefault();
    }

    /// <summary>
    /// Unknown kinds fall back to the raw kind text, or to empty for null.
    /// </summary>
    public string KindLabelKeyOf(string? kind) =>
        _providers.TryGetValue(CarrierRef.Normalize(kind ?? string.Empty), out var provider)
            ? provider.KindLabelKey
            : kind ?? string.Empty;

    public async Task<IReadOnlyDictionary<CarrierRef, string>> NamesAsync(
        IReadOnlyList<CarrierRef> carriers)
    {
        var names = new Dictionary<CarrierRef, string>();
        if (carriers.Count == 0)
            return names;

        // Groups use the raw Kind, and the dictionary lookup ignores case. Indexed writes mean a
        // carrier listed twice overwrites its entry instead of throwing.
        foreach (var group in carriers.GroupBy(carrier => carrier.Kind))
        {
            var ids = group.Select(carrier => carrier.Id).Distinct().ToList();
            if (!_providers.TryGetValue(group.Key, out var provider))
            {
                // Kind without backend — the kind text is used as the name.
                foreach (var carrier in group)
                    names[carrier] = group.Key;
                continue;
            }

            // Providers are awaited one kind after another.
            var resolved = await provider.NamesAsync(ids);
            foreach (var carrier in group)
                names[carrier] = resolved.TryGetValue(carrier.Id, out var name)
                                 && !string.IsNullOrWhiteSpace(name)
                    ? name
                    : group.Key;
        }

        return names;
    }

    public async Task<string> NameAsync(CarrierRef carrier)
    {
        var names = await NamesAsync(new[] { carrier });
        return names.TryGetValue(carrier, out var name) ? name : carrier.Kind;
    }

    public async Task<IReadOnlyList<CarrierOption>> SearchAsync(
        IReadOnlyCollection<string> kinds,
        string? term,
        int take = 20)
    {
        var options = new List<CarrierOption>();
        // Kinds equal after normalization are queried once, and kinds without a provider are
        // skipped.
        foreach (var kind in kinds.Select(CarrierRef.Normalize).Distinct())
        {
            if (!_providers.TryGetValue(kind, out var provider))
                continue;
            options.AddRange(await provider.SearchAsync(term, take));
        }

        // Each provider returns up to take options, so two kinds with take 20 gather up to 40.
        // These are sorted by name, ignoring case, and cut back to 20.
        return options
            .OrderBy(option => option.Name, System.StringComparer.CurrentCultureIgnoreCase)
            .Take(take)
            .ToList();
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so an unknown kind returns false without calling any
    /// provider.
    /// </summary>
    public async Task<bool> ExistsAsync(CarrierRef carrier) =>
        _providers.TryGetValue(carrier.Kind, out var provider)
        && await provider.ExistsAsync(carrier.Id);
}
