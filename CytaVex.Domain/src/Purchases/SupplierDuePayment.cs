using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Cashiers;
using CytaVex.Company;

namespace CytaVex.Purchases;

/// <summary>
/// One payment of a supplier due: requested, then executed through a cash movement (or
/// rejected/cancelled).
/// </summary>
[Table("SupplierDuePayments", Schema = "purchases")]
public class SupplierDuePayment : CompanyEntityBase<Guid>
{
    public Guid SupplierPaymentDueId { get; set; }

    public SupplierPaymentDue SupplierPaymentDue { get; set; }

    public DateTime Date { get; set; }

    public decimal Amount { get; set; }

    public CashierType Method { get; set; }

    [MaxLength(100)]
    public string? Reference { get; set; }

    public SupplierPaymentStatus Status { get; set; }

    /// <summary>The cash movement that executed the payment.</summary>
    public Guid? CashierId { get; set; }

    /// <summary>VAT moved from pending to deductible when this payment was executed.</summary>
    public decimal VatTransferred { get; set; }

    public Guid? VatTransferEntryId { get; set; }
}
