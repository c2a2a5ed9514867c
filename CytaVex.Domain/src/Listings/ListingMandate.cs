using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients;
using CytaVex.Company;

namespace CytaVex.Listings;

[Table("ListingMandates", Schema = "listings")]
public class ListingMandate : CompanyEntityBase<Guid>
{
    public Guid ListingId { get; set; }

    [ForeignKey(nameof(ListingId))]
    public virtual Listing? Listing { get; set; }

    public Guid OwnerId { get; set; }

    [ForeignKey(nameof(OwnerId))]
    public virtual Client? Owner { get; set; }

    [MaxLength(32)]
    public string Number { get; set; } = string.Empty;

    [MaxLength(200)]
    public string OwnerName { get; set; } = string.Empty;

    public ListingMandateKind Kind { get; set; }

    /// <summary>
    /// Day-level and inclusive: the agency holds the property from this day.
    /// </summary>
    public DateTime StartDate { get; set; }

    /// <summary>Length of the mandate in calendar months; at least one month is counted.</summary>
    public int DurationMonths { get; set; }

    /// <summary>Honoraires as a percentage of the sale price.</summary>
    public decimal FeePercent { get; set; }

    [MaxLength(1000)]
    public string? Notes { get; set; }

    public DateTime? TerminatedAt { get; set; }

    [MaxLength(500)]
    public string? TerminationReason { get; set; }

    /// <summary>
    /// Day-level and exclusive: the day the agency stops owing the marketing effort.
    /// </summary>
    [NotMapped]
    public DateTime EndExclusive => StartDate.Date.AddMonths(Math.Max(1, DurationMonths));

    [NotMapped]
    public DateTime LastDay => EndExclusive.AddDays(-1);

    /// <summary>
    /// A terminated mandate is never current, whatever its dates.
    /// </summary>
    public bool IsCurrentOn(DateTime day) =>
        !TerminatedAt.HasValue && day.Date >= StartDate.Date && day.Date < EndExclusive;

    /// <summary>
    /// Goes negative once the mandate has ended. On LastDay it is 1.
    /// </summary>
    public int DaysLeftOn(DateTime day) => (EndExclusive - day.Date).Days;

    /// <summary>
    /// Two live mandates conflict as soon as one of them is exclusive and the periods cross:
    /// the owner cannot grant two sole agencies. Two simple mandates may overlap freely.
    /// </summary>
    public static bool Blocks(IEnumerable<ListingMandate> existing, ListingMandate candidate)
    {
        // Excludes the candidate itself, so editing a saved mandate does not conflict with its own
        // row. Terminated mandates are ignored.
        var overlapping = existing
            .Where(mandate => mandate.Id != candidate.Id)
            .Where(mandate => !mandate.TerminatedAt.HasValue)
            .Where(mandate => mandate.StartDate.Date < candidate.EndExclusive
                           && candidate.StartDate.Date < mandate.EndExclusive)
            .ToList();

        // Blocks when either side is exclusive. Two simple mandates never block each other.
        return overlapping.Any(mandate => mandate.Kind == ListingMandateKind.Exclusive)
|| (candidate.Kind == ListingMandateKind.Exclusive && overlapping.Count > 0);
    }
}
