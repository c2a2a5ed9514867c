using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>
/// Remonte l'ascendance des fiches, niveau par niveau, en interrogeant les fournisseurs de
/// chaque module.
/// </summary>
public class EntityLineageRegistry : IEntityLineage
{
    /// <summary>
    /// Nombre de niveaux remontés au plus : la recherche s'arrête là, même si les relations
    /// forment une boucle.
    /// </summary>
    private const int MaximumDepth = 8;

    /// <summary>
    /// The providers are copied once into a list, so every call asks the same providers in the same
    /// order.
    /// </summary>
    private readonly IReadOnlyList<IEntityLineageProvider> _providers;

    public EntityLineageRegistry(IEnumerable<IEntityLineageProvider> providers)
    {
        _providers = providers.ToList();
    }

    /// <summary>
    /// Chaque fiche avec son ascendance, celle qui la précède directement en premier, puis celle
    /// d'après, et ainsi de suite. Les fiches sans ascendance identifiée ressortent vides.
    /// </summary>
    public async Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(
        IReadOnlyCollection<EntityRef> records)
    {
        // Every requested record gets an entry, even one with no known ancestry, so callers can
        // index the result directly. An empty input returns at once without asking any provider.
        var answer = records.ToDictionary(record => record, _ => (IReadOnlyList<EntityRef>)[]);
        if (records.Count == 0)
        {
            return answer;
        }

        var chains = records.ToDictionary(record => record, _ => new List<EntityRef>());
        // Maps each starting record to the record reached at the current level. At the start, that
        // is the record itself.
        var frontier = records.ToDictionary(record => record, record => record);
        var depth = 0;

        // The walk ends after eight levels, or sooner once no record found a new parent.
        while (depth < MaximumDepth && frontier.Count > 0)
        {
            // Distinct means that when two records share an ancestor at the same level, that
            // ancestor is asked about only once.
            var parents = await DirectParentsAsync(frontier.Values.Distinct().ToList());
            var next = new Dictionary<EntityRef, EntityRef>();

            foreach (var (root, subject) in frontier)
            {
                if (!parents.TryGetValue(subject, out var parent))
                {
                    continue;
                }

                // A parent already in the chain, or the starting record itself, means the
                // relations loop back. That record stops climbing there. For example, A to B to A
                // gives A the chain [B].
                if (chains[root].Contains(parent) || parent.Equals(root))
                {
                    continue;
                }

                chains[root].Add(parent);
                next[root] = parent;
            }

            // Records left out of next are finished. Their chain keeps what it gathered so far.
            frontier = next;
            depth++;
        }

        foreach (var (root, chain) in chains)
        {
            answer[root] = chain;
        }

        return answer;
    }

    /// <summary>
    /// Pour chaque fiche dont un fournisseur connaît l'ascendance, sa fiche de niveau supérieur.
    /// </summary>
    private async Task<Dictionary<EntityRef, EntityRef>> DirectParentsAsync(
        IReadOnlyCollection<EntityRef> records)
    {
        var parents = new Dictionary<EntityRef, EntityRef>();

        foreach (var provider in _providers)
        {
            // Type names are compared trimmed and lower-cased, so " Lease" from a provider matches
            // "lease" on a record.
            var types = provider.EntityTypes
                .Select(type => type.Trim().ToLowerInvariant())
                .ToHashSet(StringComparer.Ordinal);

            var subjects = records
                .Where(record => types.Contains(record.EntityType.Trim().ToLowerInvariant()))
                .ToList();

            // A provider with no matching records is not called at all.
            if (subjects.Count == 0)
            {
                continue;
            }

            var lineages = await provider.LineageOfAsync(subjects);

            foreach (var (subject, ancestors) in lineages)
            {
                // Only the nearest ancestor is kept. The levels above it are fetched on later
                // passes of the walk.
                if (ancestors.Count > 0)
                {
                    // When two providers answer for the same record, the later provider in the
                    // list wins.
                    parents[subject] = ancestors[0];
                }
            }
        }

        return parents;
    }
}
