/*
 * Stores a sales quote that offers one property to one client. It keeps the list price beside the
 * proposed price, how long the offer stands, its status and its seller, along with the sent and
 * decided times and an expiry reason.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Crm;

namespace CytaVex.Sales;

[Table("Quotes", Schema = "sales")]
public class Quote : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Nullable and capped at 30 characters, so a quote can exist before it is given a number.
    /// </summary>
    [StringLength(30)]
    public string? Number { get; set; }

    public Guid ClientId { get; set; }
    [StringLength(200)]
    public string ClientName { get; set; } = string.Empty;

    public PropertyKind PropertyKind { get; set; }
    public Guid PropertyId { get; set; }
    public Guid? ProjectId { get; set; }
    [StringLength(400)]
    public string PropertyLabel { get; set; } = string.Empty;

    public decimal ListPrice { get; set; }
    public decimal ProposedPrice { get; set; }
    public DateTime ValidUntil { get; set; }

    public QuoteStatus Status { get; set; }
    public long SellerUserId { get; set; }

    [StringLength(1000)]
    public string? Notes { get; set; }

    public DateTime? SentAt { get; set; }
    public DateTime? DecidedAt { get; set; }
    [StringLength(200)]
    public string? ExpiryReason { get; set; }
}
