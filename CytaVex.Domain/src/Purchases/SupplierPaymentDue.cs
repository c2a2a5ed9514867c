using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Allocations;
using CytaVex.Carriers;
using CytaVex.Company;

namespace CytaVex.Purchases;

/// <summary>
/// Échéance fournisseur: what is owed to a supplier on a date — the net of a work situation, a
/// retention release or an ad-hoc amount — and how much of it is already paid.
/// </summary>
[Table("SupplierPaymentDues", Schema = "purchases")]
public class SupplierPaymentDue : CompanyEntityBase<Guid>
{
    public Guid SupplierId { get; set; }

    public Guid? PurchaseOrderId { get; set; }

    public Guid? WorkSituationId { get; set; }

    public SupplierDueKind Kind { get; set; }

    [MaxLength(500)]
    public string? Label { get; set; }

    public DateTime DueDate { get; set; }

    public decimal Amount { get; set; }

    public decimal PaidAmount { get; set; }

    public bool IsSettled { get; set; }

    [NotMapped]
    public decimal Remaining => Amount - PaidAmount;

    /// <summary>
    /// TVA d'une situation encore en attente (4456 d'attente) jusqu'au règlement, puis la part
    /// déjà virée en déductible.
    /// </summary>
    public decimal PendingVat { get; set; }

    public decimal VatTransferred { get; set; }

    /// <summary>The entry that booked the due.</summary>
    public Guid? JournalEntryId { get; set; }

    [StringLength(50)]
    public string? CarrierType { get; set; }

    public Guid? CarrierId { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>Type and id are written together.</summary>
    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
    }

    [StringLength(50)]
    public string? AllocationType { get; set; }

    public Guid? AllocationId { get; set; }

    [NotMapped]
    public AllocationRef? Allocation => AllocationRef.Of(AllocationType, AllocationId);

    /// <summary>Passing null clears both fields at once.</summary>
    public void SetAllocation(AllocationRef? allocation)
    {
        AllocationType = allocation?.Kind;
        AllocationId = allocation?.Id;
    }
}
