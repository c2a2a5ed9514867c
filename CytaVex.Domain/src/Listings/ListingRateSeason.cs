using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Listings;

[Table("ListingRateSeasons", Schema = "listings")]
public class ListingRateSeason : CompanyEntityBase<Guid>
{
    public Guid ListingId { get; set; }

    [ForeignKey(nameof(ListingId))]
    public virtual Listing? Listing { get; set; }

    /// <summary>
    /// Day-level and inclusive: the season applies from this day.
    /// </summary>
    public DateTime From { get; set; }

    /// <summary>
    /// Day-level and exclusive: the season stops applying on this day.
    /// Exclusive upper bound so back-to-back seasons (one ends where the next begins) are
    /// expressible without an off-by-one — the same convention a booking uses.
    /// </summary>
    public DateTime To { get; set; }

    [MaxLength(120)]
    public string Name { get; set; } = string.Empty;

    public decimal NightlyRate { get; set; }

    /// <summary>
    /// Applies only when the stay starts inside this season.
    /// Null leaves the stay's minimum to the listing rather than this season.
    /// </summary>
    public int? MinimumNights { get; set; }

    /// <summary>
    /// Same half-open convention as a booking night: a night on To is outside the season.
    /// </summary>
    public bool Covers(DateTime night) => night.Date >= From.Date && night.Date < To.Date;

    /// <summary>
    /// True when [From, To) and [from, to) share at least one day. Touching ends do not count.
    /// </summary>
    public bool OverlapsWith(DateTime from, DateTime to) => From.Date < to.Date && from.Date < To.Date;
}
