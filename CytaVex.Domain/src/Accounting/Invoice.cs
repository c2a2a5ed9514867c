using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients;
using CytaVex.Company;

namespace CytaVex.Accounting;

/// <summary>
/// A sales invoice to a client or a purchase invoice from a supplier. The client's legal details
/// are copied when it is issued, so a printed invoice does not change with the client card.
/// Totals are worked out from the lines.
/// </summary>
[Table("Invoices", Schema = "acc")]
public class Invoice : CompanyEntityBase<Guid>
{
    [MaxLength(50)]
    public string Number { get; set; }

    public InvoiceDirection Direction { get; set; }

    public InvoiceStatus Status { get; set; }

    public DateTime Date { get; set; }

    public DateTime? DueDate { get; set; }

    public DateTime? IssuedAt { get; set; }

    public Guid? ClientId { get; set; }

    [ForeignKey(nameof(ClientId))]
    public Client Client { get; set; }

    public string ClientName { get; set; }
    public string ClientAddress { get; set; }
    public string ClientNif { get; set; }
    public string ClientNis { get; set; }
    public string ClientRegistreCommerce { get; set; }

    public Guid? SupplierId { get; set; }

    /// <summary>The supplier's own number of a purchase invoice.</summary>
    [MaxLength(100)]
    public string SupplierReference { get; set; }

    public Guid? PurchaseOrderId { get; set; }

    /// <summary>A purchase outside any order (hors marché), with its reason.</summary>
    public bool OffMarket { get; set; }

    [MaxLength(500)]
    public string OffMarketReason { get; set; }

    /// <summary>Set on a credit note: the invoice it cancels.</summary>
    public Guid? CreditNoteOfInvoiceId { get; set; }

    public string Notes { get; set; }

    public List<InvoiceLine> Lines { get; set; } = new();

    [NotMapped]
    public decimal TotalExclTax => Lines.Sum(line => line.AmountExclTax);

    [NotMapped]
    public decimal TotalTax => Lines.Sum(line => line.TaxAmount);

    [NotMapped]
    public decimal TotalInclTax => TotalExclTax + TotalTax;

    /// <summary>Only a draft can be edited.</summary>
    [NotMapped]
    public bool IsEditable => Status == InvoiceStatus.Draft;
}

[Table("InvoiceLines", Schema = "acc")]
public class InvoiceLine
{
    [Key]
    public Guid Id { get; set; }

    public Guid? CompanyId { get; set; }

    public Guid InvoiceId { get; set; }

    [ForeignKey(nameof(InvoiceId))]
    public Invoice Invoice { get; set; }

    public string Description { get; set; }

    [Column(TypeName = "decimal(18,3)")]
    public decimal Quantity { get; set; }

    [Column(TypeName = "decimal(18,2)")]
    public decimal UnitPrice { get; set; }

    /// <summary>Taux de TVA en pour cent (0, 9, 19 …).</summary>
    public int VatRate { get; set; }

    /// <summary>Revenue or expense account of the line; the default one when null.</summary>
    public Guid? AccountId { get; set; }

    public Guid? PropertyId { get; set; }

    public int? PropertyKind { get; set; }

    [NotMapped]
    public decimal AmountExclTax => Math.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);

    [NotMapped]
    public decimal TaxAmount => Math.Round(AmountExclTax * VatRate / 100m, 2, MidpointRounding.AwayFromZero);

    [NotMapped]
    public decimal AmountInclTax => AmountExclTax + TaxAmount;
}
