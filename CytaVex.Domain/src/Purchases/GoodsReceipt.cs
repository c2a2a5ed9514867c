using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Purchases;

/// <summary>En-tête du bon de réception — la trace physique qui fonde toute la suite.</summary>
[Table("GoodsReceipts", Schema = "purchases")]
public class GoodsReceipt : CompanyEntityBase<Guid>
{
    /// <summary>
    /// The order this receipt is recorded against; lines point to that order's lines.
    /// </summary>
    public Guid PurchaseOrderId { get; set; }

    /// <summary>Numéro du bon</summary>
    public int Number { get; set; }

    /// <summary>
    /// Defaults to the local current date when the receipt is created.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Today;

    /// <summary>Réceptionnaire</summary>
    [MaxLength(120)]
    public string? ReceivedBy { get; set; }

    [MaxLength(300)]
    public string? Notes { get; set; }

    /// <summary>
    /// Initialised so a new receipt can take lines before being saved.
    /// </summary>
    public List<GoodsReceiptLine> Lines { get; set; } = new();
}

/// <summary>
/// Quantity received for one order line; several receipts may each cover part of the same line.
/// </summary>
[Table("GoodsReceiptLines", Schema = "purchases")]
public class GoodsReceiptLine : CompanyEntityBase<Guid>
{
    public Guid GoodsReceiptId { get; set; }

    /// <summary>
    /// Must reference a line of the order named on the parent receipt.
    /// </summary>
    public Guid PurchaseOrderLineId { get; set; }

    public decimal QuantityReceived { get; set; }

    /// <summary>Peuplé uniquement pour une ligne d'article de stock</summary>
    public Guid? StockMovementId { get; set; }
}
