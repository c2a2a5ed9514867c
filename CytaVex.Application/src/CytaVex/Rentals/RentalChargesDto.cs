/*
 * Data shapes for rental charges: one recorded charge for a listing, one line of a breakdown by
 * nature, and the settlement comparing the lease's real share with the advance collected.
 * ChargeNoticeDocumentService reads the settlement and its lines to fill the printed notice.
 */
using CytaVex.Enums;

namespace CytaVex.Rentals;

/// <summary>Rendu d'une charge.</summary>
public sealed class RentalChargeDto
{
    public Guid Id { get; set; }
    public Guid ListingId { get; set; }

    public RentalChargeNature Nature { get; set; }
    public decimal Amount { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public string Label { get; set; }
}

/// <summary>
/// One line per nature. PropertyAmount is the whole property's amount, and LeaseShare is this
/// lease's part of it. The notice's property total is the sum of the PropertyAmount values.
/// </summary>
public sealed class ChargeBreakdownLineDto
{
    public RentalChargeNature Nature { get; set; }
    public decimal PropertyAmount { get; set; }
    public decimal LeaseShare { get; set; }
}

/// <summary>Le compte de charges, tel que le voit le locataire et l'agence.</summary>
public sealed class ChargeSettlementDto
{
    public Guid Id { get; set; }
    public Guid LeaseId { get; set; }
    public Guid ListingId { get; set; }

    public string LeaseNumber { get; set; } = string.Empty;
    public string TenantName { get; set; } = string.Empty;
    public string ListingName { get; set; } = string.Empty;

    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }

    /// <summary>
    /// The notice prints this with at most two decimals.
    /// </summary>
    public decimal SharePercent { get; set; }

    /// <summary>
    /// Starts empty, so summing the lines of a new settlement gives 0 instead of failing.
    /// </summary>
    public List<ChargeBreakdownLineDto> Lines { get; set; } = new();

    public decimal RealShare { get; set; }
    public decimal CollectedAdvance { get; set; }

    /// <summary>L'écart entre la part réelle et le forfait collecté.</summary>
    public decimal Balance { get; set; }
    /// <summary>
    /// IsCredit is stored next to Balance, and the notice checks IsCredit first when choosing its
    /// wording.
    /// </summary>
    public bool IsCredit { get; set; }

    /// <summary>
    /// Outcome and SettledAt record the closing of the settlement. SettledAt is not nullable,
    /// unlike the dates in the lease DTOs.
    /// </summary>
    public ChargeSettlementOutcome Outcome { get; set; }
    public DateTime SettledAt { get; set; }
}
