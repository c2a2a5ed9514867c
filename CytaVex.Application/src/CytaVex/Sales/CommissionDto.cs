using CytaVex.Crm;
using CytaVex.Domain;

namespace CytaVex.Sales;

/// <summary>
/// A commission on a won sale — read model, one line per sold property (a deal
/// may bundle apartments with their parking lot and cellar). Carries the
/// resolved property and client labels plus the stored amount base, so the list
/// needs no cross-aggregate round trip.
/// </summary>
public sealed class CommissionDto
{
    public Guid Id { get; set; }

    public PropertyKind PropertyKind { get; set; }
    public Guid PropertyId { get; set; }
    public string PropertyLabel { get; set; } = string.Empty;

    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;

    /// <summary>
    /// Null means no rep is attributed yet; such rows are the ones UnassignedOnly lists.
    /// </summary>
    public long? SellerUserId { get; set; }
    public string? SellerName { get; set; }

    public string? SellerChangeReason { get; set; }

    /// <summary>
    /// Base, Percent and FixedAmount are stored as used, so Amount can be shown without recomputing
    /// from current prices.
    /// </summary>
    public decimal Base { get; set; }
    public decimal Percent { get; set; }
    public decimal? FixedAmount { get; set; }
    public decimal Amount { get; set; }

    public CommissionStatus Status { get; set; }
    public DateTime CreationTime { get; set; }
    /// <summary>
    /// Null until the commission is validated; PaidAt likewise stays null until payment.
    /// </summary>
    public DateTime? ValidatedAt { get; set; }
    public DateTime? PaidAt { get; set; }
}
