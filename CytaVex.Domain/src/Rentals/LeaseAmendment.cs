using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Rentals;

/// <summary>
/// A proposed rent change on a lease, kept with both old and new amounts so the decision can be
/// audited.
/// </summary>
[Table("LeaseAmendments", Schema = "rentals")]
public class LeaseAmendment : CompanyEntityBase<Guid>
{
    public Guid LeaseId { get; set; }

    /// <summary>Date à partir de laquelle le nouveau loyer s'applique.</summary>
    public DateTime EffectiveDate { get; set; }

    /// <summary>
    /// Snapshot of the rent before the change, so later rent edits do not alter the record.
    /// </summary>
    public decimal PreviousRent { get; set; }

    public decimal NewRent { get; set; }

    /// <summary>Pourcentage appliqué (signé : hausse positive, baisse négative).</summary>
    public decimal Percent { get; set; }

    /// <summary>
    /// DecidedAt, DecidedByUserId and DeclineReason are only filled once this status leaves its
    /// pending value.
    /// </summary>
    public LeaseAmendmentStatus Status { get; set; }

    public DateTime? DecidedAt { get; set; }

    public long? DecidedByUserId { get; set; }

    [StringLength(500)]
    public string? DeclineReason { get; set; }
}
