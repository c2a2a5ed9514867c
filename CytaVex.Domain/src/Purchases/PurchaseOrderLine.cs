/*
 * An order line whose amounts are derived rather than stored, each rounded to cents; the order's
 * totals sum them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Purchases;

[Table("PurchaseOrderLines", Schema = "purchases")]
public class PurchaseOrderLine : ICompanyEntity
{
    public Guid Id { get; set; }
    public Guid? CompanyId { get; set; }

    public Guid PurchaseOrderId { get; set; }

    public virtual PurchaseOrder PurchaseOrder { get; set; } = null!;

    [Required]
    [StringLength(500)]
    public string Designation { get; set; } = string.Empty;

    public decimal Quantity { get; set; } = 1;

    [StringLength(50)]
    public string? Unit { get; set; }

    public decimal UnitPrice { get; set; }

    /// <summary>entre 0 et 100</summary>
    public int VatRate { get; set; } = 19;

    public Guid? StockArticleId { get; set; }

    /// <summary>Montant HT de la ligne. Calculé au lieu d'être stocké</summary>
    [NotMapped]
    public decimal AmountExclTax => Math.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// VAT is taken on the already rounded excl-tax amount: 3 × 12.345 = 37.035 rounds to 37.04,
    /// 19% of that is 7.0376, which rounds to 7.04, for a total of 44.08.
    /// </summary>
    [NotMapped]
    public decimal VatAmount => Math.Round(AmountExclTax * VatRate / 100, 2, MidpointRounding.AwayFromZero);

    [NotMapped]
    public decimal AmountInclTax => AmountExclTax + VatAmount;
}
