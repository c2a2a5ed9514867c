/*
 * A charge amount for a listing over a dated period, classified by its nature.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Rentals;

[Table("RentalCharges", Schema = "rentals")]
public class RentalCharge : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Keyed by listing rather than by lease.
    /// </summary>
    public Guid ListingId { get; set; }

    public RentalChargeNature Nature { get; set; }

    public decimal Amount { get; set; }

    /// <summary>Premier jour de la période couverte.</summary>
    public DateTime PeriodStart { get; set; }

    /// <summary>Fin de la période couverte.</summary>
    public DateTime PeriodEnd { get; set; }

    [MaxLength(300)]
    public string? Label { get; set; }
}
