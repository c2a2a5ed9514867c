/*
 * Models a price consultation: a request lists the items to price, each supplier offer prices them
 * through offer lines, and the award fields record which supplier won, why and when. Lines and
 * offers point back to the request by PriceRequestId; offer lines point to their offer by OfferId,
 * and LineId names the request line being priced.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Purchases;

/// <summary>
/// Unlike the purchase order tables, these four name no schema in their Table attribute.
/// </summary>
[Table("PriceRequests")]
public class PriceRequest : CompanyEntityBase<Guid>
{
    [MaxLength(32)]
    public string Number { get; set; } = string.Empty;

    [Required][MaxLength(300)]
    public string Subject { get; set; } = string.Empty;

    /// <summary>Type de porteur (<c>building</c> ou <c>promotion</c>), facultatif.</summary>
    [MaxLength(64)]
    public string? CarrierType { get; set; }

    public Guid? CarrierId { get; set; }

    public Guid? ProjectId { get; set; }

    public DateTime? DueDate { get; set; }

    [MaxLength(2000)]
    public string? Notes { get; set; }

    public PriceRequestStatus Status { get; set; }

    public Guid? AwardedSupplierId { get; set; }

    [MaxLength(2000)]
    public string? AwardReason { get; set; }

    public DateTime? AwardedAt { get; set; }

    // Renseigné à la commande : une commande, une consultation
    public Guid? PurchaseOrderId { get; set; }

    public List<PriceRequestLine> Lines { get; set; } = new();

    public List<PriceRequestOffer> Offers { get; set; } = new();
}

/// <summary>
/// Lines, offers and offer lines carry their own Id and no company field, as they do not derive
/// from CompanyEntityBase.
/// </summary>
[Table("PriceRequestLines")]
public class PriceRequestLine
{
    public Guid Id { get; set; }
    public Guid PriceRequestId { get; set; }
    public PriceRequest? PriceRequest { get; set; }

    /// <summary>
    /// Rank orders the lines within one request.
    /// </summary>
    public int Rank { get; set; }

    [Required][MaxLength(300)]
    public string Designation { get; set; } = string.Empty;

    public decimal Quantity { get; set; } = 1;

    [MaxLength(32)]
    public string? Unit { get; set; }
}

[Table("PriceRequestOffers")]
public class PriceRequestOffer
{
    public Guid Id { get; set; }
    public Guid PriceRequestId { get; set; }
    public PriceRequest? PriceRequest { get; set; }

    public Guid SupplierId { get; set; }

    [MaxLength(200)]
    public string SupplierName { get; set; } = string.Empty;

    public bool IsReceived { get; set; }

    public DateTime? ReceivedAt { get; set; }

    public int? DelayDays { get; set; }

    [MaxLength(1000)]
    public string? Notes { get; set; }

    public List<PriceRequestOfferLine> Lines { get; set; } = new();
}

[Table("PriceRequestOfferLines")]
public class PriceRequestOfferLine
{
    public Guid Id { get; set; }
    public Guid OfferId { get; set; }
    public PriceRequestOffer? Offer { get; set; }

    public Guid LineId { get; set; }

    public decimal UnitPrice { get; set; }

    /// <summary>
    /// A whole percent, defaulting to 19 as on purchase order lines.
    /// </summary>
    public int VatRate { get; set; } = 19;
}
