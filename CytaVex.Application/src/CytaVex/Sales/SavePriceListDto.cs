using CytaVex.Crm;
using CytaVex.Domain;

namespace CytaVex.Sales;

/// <summary>Write model — one tariff line. Exactly one of prices must be set; the domain enforces it.</summary>
public sealed class SavePriceListLineDto : IHasConcurrencyToken
{
    /// <summary>
    /// Each line carries its own concurrency token, separate from the schedule's.
    /// </summary>
    public byte[] RowVersion { get; set; }
    public PropertyKind PropertyKind { get; set; }
    /// <summary>
    /// Set only for apartment lines; leave null for project-wide, parking and cellar lines.
    /// </summary>
    public Guid? ApartmentTypeId { get; set; }
    public decimal? PricePerSqm { get; set; }
    public decimal? FixedPrice { get; set; }
}

/// <summary>Write model — create or update a project's phased price schedule.</summary>
public sealed class SavePriceListDto : IHasConcurrencyToken
{
    public byte[] RowVersion { get; set; }
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }

    public string PhaseName { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }

    /// <summary>
    /// The list describes the whole schedule, so lines left out of it are not kept.
    /// </summary>
    public List<SavePriceListLineDto> Lines { get; set; } = [];
}
