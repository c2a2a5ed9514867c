/*
 * Maps follow-up references to the one party each concerns, for lineage lookups. Records of other
 * types are ignored. The remaining ids are deduplicated and fetched in one read-only query against
 * party interactions. Each match yields its client, otherwise its supplier, otherwise no parent.
 */
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Modularity;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

/// <summary>
/// Resolves the parties a follow-up interacts with — its client or supplier — from the party
/// interaction it records, looked up by the <c>FollowUp</c> id.
/// </summary>
public class FollowUpPartyLineageProvider : IEntityLineageProvider
{
    private readonly IRepository<PartyInteraction, Guid> _interactions;

    public FollowUpPartyLineageProvider(IRepository<PartyInteraction, Guid> interactions)
    {
        _interactions = interactions;
    }

    /// <summary>
    /// Only records of this type are handled, and LineageOfAsync matches this name without regard
    /// to case.
    /// </summary>
    public IReadOnlyCollection<string> EntityTypes => ["followup"];

    public async Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(
        IReadOnlyCollection<EntityRef> records)
    {
        var result = new Dictionary<EntityRef, IReadOnlyList<EntityRef>>();

        var ids = records
            .Where(record => string.Equals(record.EntityType, "followup", StringComparison.OrdinalIgnoreCase))
            .Select(record => record.Id)
            .Distinct()
            .ToList();
        // Returning early here skips the database round trip when no follow-up was passed.
        if (ids.Count == 0)
        {
            return result;
        }

        var interactions = await _interactions.GetAll()
            .AsNoTracking()
            .Where(interaction => ids.Contains(interaction.Id))
            .Select(interaction => new { interaction.Id, interaction.ClientId, interaction.SupplierId })
            .ToListAsync();

        // An id with no matching interaction gets no entry at all, while a match with neither
        // party maps to an empty list.
        foreach (var interaction in interactions)
        {
            result[new EntityRef("followup", interaction.Id)] = interaction.ClientId is { } clientId
                ? [new EntityRef("client", clientId)]
                : interaction.SupplierId is { } supplierId
                    ? [new EntityRef("supplier", supplierId)]
                    : [];
        }

        return result;
    }
}
