/*
 * Data objects that carry a price request, its lines and each supplier's offer of per-line unit
 * prices with a VAT rate, plus a side-by-side comparison of those offers, one row per supplier.
 * The request exposes two counts worked out from its offer list; every other value is a plain
 * settable property filled elsewhere.
 */
namespace CytaVex.Purchases;

// What the purchase module passes across the module surface for price requests and their comparison.

public sealed class PriceRequestLineDto {
    public Guid      Id           { get; set; }
    public int       Rank         { get; set; }
    public string    Designation  { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to one unit when a line is created without a quantity.
    /// </summary>
    public decimal   Quantity     { get; set; } = 1m;
    // May be null.
    public string?   Unit         { get; set; }
}

public sealed class OfferPriceDto {
    public Guid    LineId    { get; set; }
    public decimal UnitPrice { get; set; }
    public int     VatRate   { get; set; } = 19;
}

public sealed class PriceRequestOfferDto {
    public Guid      Id           { get; set; }
    public Guid      SupplierId   { get; set; }
    public string    SupplierName { get; set; } = string.Empty;

    public bool      IsReceived   { get; set; }
    public DateTime? ReceivedAt   { get; set; }
    public int?      DelayDays    { get; set; }
    public string?   Notes        { get; set; }

    public List<OfferPriceDto> Prices { get; set; } = [];
}

public sealed class PriceRequestDto {
    public Guid     Id        { get; set; }
    public CytaVex.Carriers.CarrierRef? Carrier { get; set; }
    public Guid?    ProjectId { get; set; }

    public string    Number   { get; set; } = string.Empty;
    public string    Subject  { get; set; } = string.Empty;
    public DateTime? DueDate  { get; set; }
    public string?   Notes    { get; set; }

    public PriceRequestStatus Status { get; set; }

    public Guid?     AwardedSupplierId { get; set; }
    public string?   AwardedSupplierName { get; set; }
    public string?   AwardReason { get; set; }
    public DateTime? AwardedAt { get; set; }
    // The purchase order opened from the award, if any.
    public Guid?    PurchaseOrderId { get; set; }
    public string?  PurchaseOrderNumber { get; set; }

    public List<PriceRequestLineDto>  Lines  { get; set; } = [];
    /// <summary>
    /// Both lists start empty rather than null, so the counts below return 0 on a fresh object
    /// instead of throwing.
    /// </summary>
    public List<PriceRequestOfferDto> Offers { get; set; } = [];

    public DateTime CreationTime { get; set; }
    /// <summary>
    /// Worked out from Offers on each read: with three offers of which two are received,
    /// SuppliersConsulted is 3 and OffersReceived is 2.
    /// </summary>
    public int SuppliersConsulted => Offers.Count;
    public int OffersReceived    => Offers.Count(o => o.IsReceived);
}

public sealed class ComparisonRowDto {
    public Guid    SupplierId   { get; set; }
    public string  SupplierName { get; set; } = string.Empty;
    public bool    IsReceived   { get; set; }
    public int?    DelayDays    { get; set; }

    // An offer covering part of the request is legitimate — a supplier need not
    // quote for everything. "Priced on each line" is not the same as "priced".
    public List<decimal?> LinePrices  { get; set; } = [];
    /// <summary>
    /// Nullable for the same reason as LinePrices.
    /// </summary>
    public List<decimal?> LineAmounts { get; set; } = [];

    public decimal TotalExclTax { get; set; }
    public decimal TotalInclTax { get; set; }

    /// <summary>
    /// Rank and the three flags are stored values; nothing in this class works them out from the
    /// totals.
    /// </summary>
    public int  Rank        { get; set; }
    public bool IsCheapest  { get; set; }
    public bool IsFastest   { get; set; }
    public bool IsAwarded   { get; set; }
}

public sealed class PriceComparisonDto {
    public Guid                       RequestId          { get; set; }
    public List<PriceRequestLineDto>  Lines              { get; set; } = [];
    public List<ComparisonRowDto>     Rows               { get; set; } = [];
    /// <summary>
    /// An entry may be null, leaving that line with no supplier named as best.
    /// </summary>
    public List<Guid?>                BestSupplierPerLine { get; set; } = [];
    public decimal                    Spread             { get; set; }
}
