using CytaVex.Crm;
using CytaVex.Domain;

namespace CytaVex.Sales;

/// <summary>Read model for a price proposal — carries the resolved client and property labels.</summary>
public sealed class QuoteDto : IHasConcurrencyToken
{
    public byte[] RowVersion { get; set; }
    public Guid Id { get; set; }
    public string? Number { get; set; }

    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;

    public PropertyKind PropertyKind { get; set; }
    public Guid PropertyId { get; set; }

    /// <summary>The property's project — lets the web app view the unit without a lookup.</summary>
    public Guid? ProjectId { get; set; }

    public string PropertyLabel { get; set; } = string.Empty;

    public decimal ListPrice { get; set; }
    public decimal ProposedPrice { get; set; }

    /// <summary>How far below the list price the proposal sits, in percent (negative when above it, 0 without a list price).</summary>
    public decimal DiscountPercent =>
        ListPrice > 0 ? Math.Round((ListPrice - ProposedPrice) / ListPrice * 100m, 2) : 0m;

    public DateTime ValidUntil { get; set; }

    public QuoteStatus Status { get; set; }

    /// <summary>
    /// Always set on a quote; commission resolution uses it as the closing rep.
    /// </summary>
    public long SellerUserId { get; set; }
    public string? SellerName { get; set; }

    public string? Notes { get; set; }

    /// <summary>Creation date of the proposal, UTC.</summary>
    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Used before CreationTime to order signed quotes when picking the commission rep.
    /// </summary>
    public DateTime? SentAt { get; set; }
    public DateTime? DecidedAt { get; set; }

    /// <summary>Why the proposal lapsed, when <see cref="Status"/> is <see cref="QuoteStatus.Expire"/>.</summary>
    public string? ExpiryReason { get; set; }
}
