/*
 * Data shapes for goods receipts against a purchase order. They cover per-line progress, past
 * receipts and overall progress, plus the input used to record a new receipt line by line.
 */
namespace CytaVex.Purchases;

public sealed class ReceiptLineProgressDto
{
    public Guid LineId { get; set; }
    public string Designation { get; set; } = string.Empty;
    public string? Unit { get; set; }
    public decimal Ordered { get; set; }
    public decimal Received { get; set; }
    /// <summary>
    /// Over-receipt never shows as negative: ordered 10 and received 12 gives 0.
    /// </summary>
    public decimal Remaining => Math.Max(0m, Ordered - Received);

    /// <summary>Prix unitaire.</summary>
    public decimal UnitPrice { get; set; }

    public Guid? StockArticleId { get; set; }
}

public sealed class GoodsReceiptDto
{
    public Guid Id { get; set; }
    public int Number { get; set; }
    public DateTime Date { get; set; }
    public string? ReceivedBy { get; set; }
    public string? Notes { get; set; }
    public decimal ValueExclTax { get; set; }
    public int StockEntries { get; set; }
}

public sealed class ReceiptProgressDto
{
    public List<ReceiptLineProgressDto> Lines { get; set; } = [];
    public List<GoodsReceiptDto> Receipts { get; set; } = [];

    /// <summary>Pourcentage reçu.</summary>
    public decimal Percent { get; set; }
    public decimal ReceivedValueExclTax { get; set; }
    public decimal OrderedValueExclTax { get; set; }
    /// <summary>
    /// An order whose ordered value is zero never counts as complete. Completion compares values,
    /// not per-line quantities.
    /// </summary>
    public bool IsComplete => OrderedValueExclTax > 0m && ReceivedValueExclTax >= OrderedValueExclTax;
}

/// <summary>
/// Une ligne reçue.
/// </summary>
public sealed class ReceiveLineDto
{
    public Guid LineId { get; set; }
    public decimal Quantity { get; set; }
    public bool CreateStockEntry { get; set; }

    public Guid? StockArticleId { get; set; }
}

public sealed class ReceiveGoodsDto
{
    public Guid PurchaseOrderId { get; set; }
    /// <summary>
    /// Defaults to the local date at construction time, with no time part.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Today;
    public string? ReceivedBy { get; set; }
    public string? Notes { get; set; }
    public List<ReceiveLineDto> Lines { get; set; } = [];
}
