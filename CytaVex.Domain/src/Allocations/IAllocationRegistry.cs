using CytaVex.Carriers;

namespace CytaVex.Allocations;

/// <summary>
/// The kind-dispatching registry — every move feature (treasury, bank recon, journal,
/// pay-period) resolves an allocation's display strings, its result carrier's eligible
/// choices and its ownership check through here, never through module code.
/// Registration is by EntityType, so a new kind never touches the platform code that
/// calls this.
/// </summary>
public interface IAllocationRegistry
{
    /// <summary>Registered allocation kinds, informational.</summary>
    IReadOnlyList<string> Kinds { get; }

    /// <summary>Whether <paramref name="kind"/> is a registered allocation kind.</summary>
    bool Knows(string kind);

    /// <summary>The registered provider's i18n key for a kind's human label.</summary>
    string KindLabelKeyOf(string kind);

    /// <summary>
    /// Display names for a mix of allocations (any kinds) — missing/forbidden rows
    /// omitted (a caller falls back to its own generic "allocation").
    /// </summary>
    Task<IReadOnlyDictionary<AllocationRef, string>> NamesAsync(IReadOnlyList<AllocationRef> allocations);

    /// <summary>
    /// Search a carrier's eligible allocations, filtered by <paramref name="term"/>.
    /// </summary>
    Task<IReadOnlyList<AllocationOption>> SearchAsync(CarrierRef carrier, string term, int take = 50);

    /// <summary>
    /// Whether <paramref name="allocation"/> belongs to <paramref name="carrier"/>'s
    /// eligible set — cross-carrier mutations (re-point) check it.
    /// </summary>
    Task<bool> BelongsToAsync(AllocationRef allocation, CarrierRef carrier);
}
