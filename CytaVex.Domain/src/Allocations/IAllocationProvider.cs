using CytaVex.Carriers;

namespace CytaVex.Allocations;

/// <summary>
/// An application's adapter for one kind of allocation object.
/// The host registry unions them.
/// </summary>
public interface IAllocationProvider
{
    /// <summary>The allocation-object kind this provider serves.</summary>
    string Kind { get; }

    /// <summary>Localization key of the kind label.</summary>
    string KindLabelKey { get; }

    /// <summary>Searchable options for the selector.</summary>
    Task<IReadOnlyList<AllocationOption>> SearchAsync(CarrierRef carrier, string term, int take);

    /// <summary>Resolved display names; unknown ids are simply omitted.</summary>
    Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids);

    /// <summary>The tenancy cross-check: does this object belong to the carrier's holding?</summary>
    Task<bool> BelongsToAsync(Guid id, CarrierRef carrier);
}
