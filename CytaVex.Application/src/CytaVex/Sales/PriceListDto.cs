using CytaVex.Crm;
using CytaVex.Domain;

namespace CytaVex.Sales;

/// <summary>Read model — one configured price for a (project, property kind).</summary>
public sealed class PriceListLineDto
{
    public Guid Id { get; set; }
    public PropertyKind PropertyKind { get; set; }

    /// <summary>Set for apartment lines; null for project-wide, parking and cellar lines.</summary>
    public Guid? ApartmentTypeId { get; set; }

    /// <summary>Resolved apartment-type name for display; null when not an apartment line.</summary>
    public string? ApartmentTypeName { get; set; }

    /// <summary>
    /// Normally only one of PricePerSqm and FixedPrice is set, matching the write model's rule.
    /// </summary>
    public decimal? PricePerSqm { get; set; }
    public decimal? FixedPrice { get; set; }
}

/// <summary>
/// A phased price schedule — read model. Holds the tariff lines effective from
/// <see cref="StartDate"/> to the day before the next phase starts.
/// </summary>
public sealed class PriceListDto : IHasConcurrencyToken
{
    /// <summary>
    /// Concurrency token: send it back unchanged on save so a stale edit is rejected.
    /// </summary>
    public byte[] RowVersion { get; set; }
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }

    public string PhaseName { get; set; } = string.Empty;
    /// <summary>
    /// A phase ends the day before the next phase of the same project starts, so phases must not
    /// share a start date.
    /// </summary>
    public DateTime StartDate { get; set; }
    public bool IsArchived { get; set; }

    /// <summary>True when <see cref="StartDate"/> is on or before now and not archived.</summary>
    public bool IsActive { get; set; }

    public List<PriceListLineDto> Lines { get; set; } = [];
}
