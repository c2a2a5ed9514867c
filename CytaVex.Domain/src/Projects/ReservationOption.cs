using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Rentals;

namespace CytaVex.Projects;

/// <summary>
/// A time-limited option a client holds on a unit (apartment, parking or premise) against a
/// deposit: it is confirmed into a sale, cancelled, or expires at OptionUntil.
/// </summary>
[Table("ReservationOptions")]
public class ReservationOption : CompanyEntityBase<Guid>
{
    public Guid UnitId { get; set; }

    /// <summary>Kind of unit: "apartment", "parking" or "premise".</summary>
    public string UnitKind { get; set; } = string.Empty;
    public Guid ClientId { get; set; }

    public DateTime OptionUntil { get; set; }
    public decimal DepositRequired { get; set; }
    public ReservationOptionStatus Status { get; set; }

    public DateTime? ConfirmedAt { get; set; }
    public DateTime? ExpiredAt { get; set; }
    public DateTime? CancelledAt { get; set; }

    /// <summary>What became of the deposit on cancellation; null while the option is active.</summary>
    public DepositOutcome? CancelOutcome { get; set; }
    public string CancelReason { get; set; }

    /// <summary>The cash movement that paid the deposit back, when refunded.</summary>
    public Guid? RefundCashierId { get; set; }
}
