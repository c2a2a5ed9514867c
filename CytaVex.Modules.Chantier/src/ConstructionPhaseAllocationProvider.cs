/*
 * Offers construction phases as allocation targets scoped to one carrier. SearchAsync keeps phases
 * whose CarrierType and CarrierId match the carrier, optionally narrows them by a name fragment,
 * sorts them by Order and caps the result at take. NamesAsync turns phase ids into display names,
 * and BelongsToAsync checks that a phase sits under a given carrier. Each query runs to completion
 * before Task.FromResult wraps it.
 */
using CytaVex.Allocations;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Domain;

namespace CytaVex.Modules.Chantier;

/// <summary>Kind <c>phase</c> — allocates a ConstructionPhase belonging to the given carrier. The carrier passed to Search* selects
/// which phases are offered. The reference id is the ConstructionPhase Id.</summary>
public sealed class ConstructionPhaseAllocationProvider(IRepository<ConstructionPhase, Guid> phases) : IAllocationProvider
{
    public string Kind => "phase";
    public string KindLabelKey => "ConstructionPhase";

    public async Task<IReadOnlyList<AllocationOption>> SearchAsync(CarrierRef carrier, string? term, int take)
    {
        var kind = carrier.Kind;
        var id = carrier.Id;
        var query = phases.GetAll().Where(phase => phase.CarrierType == kind && phase.CarrierId == id);
        if (!string.IsNullOrWhiteSpace(term))
        {
            // The match ignores case because both sides are lowercased: a term "  Gros " becomes
            // "gros" and matches a phase named "GROS oeuvre".
            var text = term.Trim().ToLower();
            query = query.Where(phase => phase.Name.ToLower().Contains(text));
        }
        var rows = await Task.FromResult(query.OrderBy(phase => phase.Order).Take(take)
            .Select(phase => new { phase.Id, phase.Name }).ToList());
        return rows.Select(row => new AllocationOption(new AllocationRef(Kind, row.Id), row.Name)).ToList();
    }

    public async Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids)
    {
        // An empty id list returns at once without querying the repository.
        if (ids.Count == 0)
        {
            return new Dictionary<Guid, string>();
        }
        var rows = await Task.FromResult(phases.GetAll().Where(phase => ids.Contains(phase.Id))
            .Select(phase => new { phase.Id, phase.Name }).ToList());
        // A null name becomes an empty string.
        return rows.ToDictionary(row => row.Id, row => row.Name ?? string.Empty);
    }

    public Task<bool> BelongsToAsync(Guid id, CarrierRef carrier)
    {
        var kind = carrier.Kind;
        var carrierId = carrier.Id;
        // A phase that exists under a different carrier yields false, just like an unknown id.
        return Task.FromResult(phases.GetAll().Any(phase => phase.Id == id && phase.CarrierType == kind && phase.CarrierId == carrierId));
    }
}
