/*
 * Maps credit-file and legal-chain references to the apartment each one belongs to. LineageOfAsync
 * uses Ids to split the incoming references by type. It runs at most one read-only query per type,
 * loading only Id and ApartmentId, and fills one shared dictionary. Credit files are handled
 * first, then legal chains, and each query is awaited before the next starts.
 */
using CytaVex.Domain;
using CytaVex.Financing;
using CytaVex.Legal;
using CytaVex.Modularity;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

/// <summary>Chaine lien-du-contact des satellites de la vente : le dossier de financement
/// (<see cref="CreditFile"/>) et le fil juridique (<see cref="LegalChain"/>) remontent
/// a l'appartement. En un lot, requete filtree par identifiants.</summary>
public class SaleSatelliteLineageProvider : IEntityLineageProvider
{
    private readonly IRepository<CreditFile, Guid> _creditFiles;
    private readonly IRepository<LegalChain, Guid> _chains;

    public SaleSatelliteLineageProvider(IRepository<CreditFile, Guid> creditFiles, IRepository<LegalChain, Guid> chains)
    {
        _creditFiles = creditFiles;
        _chains = chains;
    }

    public IReadOnlyCollection<string> EntityTypes => new[] { "creditfile", "legalchain" };

    public async Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(
        IReadOnlyCollection<EntityRef> records)
    {
        var map = new Dictionary<EntityRef, IReadOnlyList<EntityRef>>();

        // Example: for records [creditfile A, CREDITFILE A, legalchain B], Ids returns [A] here
        // and [B] below, since type matching ignores case and Distinct drops the repeat.
        var creditFileIds = Ids(records, "creditfile");
        if (creditFileIds.Count > 0)
        {
            var files = await _creditFiles.GetAll().AsNoTracking()
                .Where(file => creditFileIds.Contains(file.Id))
                .Select(file => new { file.Id, file.ApartmentId })
                .ToListAsync();
            // Each credit file found maps to a single apartment, and ids missing from the store
            // get no entry in the map.
            foreach (var file in files)
                map[new EntityRef("creditfile", file.Id)] =
                    new[] { new EntityRef("apartment", file.ApartmentId) };
        }

        var chainIds = Ids(records, "legalchain");
        // An empty id list skips the second query, so a batch with only credit files costs one
        // round trip.
        if (chainIds.Count > 0)
        {
            var chains = await _chains.GetAll().AsNoTracking()
                .Where(chain => chainIds.Contains(chain.Id))
                .Select(chain => new { chain.Id, chain.ApartmentId })
                .ToListAsync();
            foreach (var chain in chains)
                map[new EntityRef("legalchain", chain.Id)] =
                    new[] { new EntityRef("apartment", chain.ApartmentId) };
        }
        return map;
    }

    /// <summary>
    /// Filters by type ignoring case and removes duplicate ids, and an empty result tells the
    /// caller to skip that type's query.
    /// </summary>
    private static List<Guid> Ids(IReadOnlyCollection<EntityRef> records, string entityType)
        => records
            .Where(record => string.Equals(record.EntityType, entityType, StringComparison.OrdinalIgnoreCase))
            .Select(record => record.Id)
            .Distinct()
            .ToList();
}
