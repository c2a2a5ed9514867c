using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using CytaVex.Allocations;
using CytaVex.Carriers;
using CytaVex.Company;

namespace CytaVex.Purchases;

/// <summary>
/// Bon de commande - une enveloppe sous laquelle s'empile la facturation réelle.
/// </summary>
[Table("PurchaseOrders", Schema = "purchases")]
public class PurchaseOrder : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Required and capped at 500 characters, as on the printed order.
    /// </summary>
    [Required]
    [StringLength(500)]
    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// Nullable: an order may exist without a number yet.
    /// </summary>
    public string? Number { get; set; }

    public PurchaseOrderStatus Status { get; set; }

    /// <summary>
    /// Renseigné seulement lorsque le porteur est une promotion (voir <see cref="SetCarrier"/>).
    /// </summary>
    public Guid? ProjectId { get; set; }

    /// <summary>toujours renseigné avec CarrierId.</summary>
    [StringLength(50)]
    public string? CarrierType { get; set; }

    /// <summary>
    /// Set only through SetCarrier so that type and id stay paired.
    /// </summary>
    public Guid? CarrierId { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>
    /// Porté par ce setter : taper l'un sans l'autre casserait le
    /// "tous deux ensemble ou aucun des deux".
    /// </summary>
    public void SetCarrier(CarrierRef carrier)
    {
        // The three assignments must stay together; ProjectId mirrors the carrier id only for a
        // promotion.
        CarrierType = carrier.Kind;
        CarrierId = carrier.Id;
        // Any other carrier kind clears ProjectId, dropping a link left over from a previous
        // carrier.
        ProjectId = carrier.Kind == "promotion" ? carrier.Id : null;
    }

    /// <summary>
    /// SupplierName is a frozen copy; renaming the supplier does not change printed orders.
    /// </summary>
    public Guid SupplierId { get; set; }

    /// <summary>Figé pour l'impression</summary>
    public string? SupplierName { get; set; }

    /// <summary>facultatif</summary>
    public Guid? ConstructionTaskId { get; set; }

    [StringLength(50)]
    public string? AllocationType { get; set; }

    /// <summary>
    /// Like the carrier pair, type and id are written together through SetAllocation.
    /// </summary>
    public Guid? AllocationId { get; set; }

    [NotMapped]
    public AllocationRef? Allocation => AllocationRef.Of(AllocationType, AllocationId);

    /// <summary>
    /// Passing null clears both fields at once.
    /// </summary>
    public void SetAllocation(AllocationRef? allocation)
    {
        AllocationType = allocation?.Kind;
        AllocationId = allocation?.Id;
    }

    /// <summary>
    /// Percent applied to the base chosen by RetentionBasis; defaults to 5.
    /// </summary>
    public decimal RetentionPercent { get; set; } = 5m;

    public RetentionBasis RetentionBasis { get; set; }

    /// <summary>Une mention de la CCAG-Travaux</summary>
    public int GuaranteeMonths { get; set; } = 12;

    /// <summary>Clause du type "dans les 5 jours ..."</summary>
    [StringLength(200)]
    public string? ExecutionDelay { get; set; }

    /// <summary>Écart en points accepté par le marché. 0 = pacte au centime.</summary>
    public decimal SettlementTolerance { get; set; }

    /// <summary>
    /// Points to the order this one amends, when it is an amendment.
    /// </summary>
    public Guid? AmendmentOfId { get; set; }

    /// <summary>Issu d'un appel d'offres clos</summary>
    public Guid? FrameworkContractId { get; set; }

    /// <summary>
    /// Cumul HT des factures validées.
    /// </summary>
    public decimal InvoicedTotal { get; set; }

    public DateTime? SentAt { get; set; }

    public DateTime? FinalAcceptanceDate { get; set; }

    public DateTime? CancelledAt { get; set; }

    [StringLength(500)]
    public string? CancellationReason { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// Totals are summed from the lines each time, so Lines must be loaded or they read as zero.
    /// </summary>
    [NotMapped]
    public decimal TotalExclTax => Lines.Sum(l => l.AmountExclTax);

    [NotMapped]
    public decimal TotalVat => Lines.Sum(l => l.VatAmount);

    [NotMapped]
    public decimal TotalInclTax => TotalExclTax + TotalVat;

    [NotMapped]
    public decimal RetentionAmount => RetentionOn(TotalInclTax, TotalVat);

    /// <summary>Retenue de garantie sur un montant, selon la base choisie.</summary>
    public decimal RetentionOn(decimal amountInclTax, decimal vat)
    {
        // Excluding tax retains on the amount before VAT; e.g. 5% of 1190 incl. tax with 190 VAT
        // is 50.00.
        var basis = RetentionBasis == RetentionBasis.ExclTax
            ? amountInclTax - vat
            : amountInclTax;

        return Math.Round(basis * RetentionPercent / 100m, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Only drafts can be changed; once sent, lines and amounts are fixed.
    /// </summary>
    [NotMapped]
    public bool IsEditable => Status == PurchaseOrderStatus.Draft;

    [NotMapped]
    public bool IsCommitted => IsCommittedStatus(Status);

    /// <summary>The statuses of a committed order, one list for the order and the screens' rows.</summary>
    public static bool IsCommittedStatus(PurchaseOrderStatus status) => status is
        PurchaseOrderStatus.Sent or
        PurchaseOrderStatus.InProgress or
        PurchaseOrderStatus.PartiallyReceived or
        PurchaseOrderStatus.Settled;

    /// <summary>
    /// Query form of IsCommitted for database filters; the two status lists must stay identical.
    /// </summary>
    public static Expression<Func<PurchaseOrder, bool>> Committed
        => order => order.Status == PurchaseOrderStatus.Sent
            || order.Status == PurchaseOrderStatus.InProgress
            || order.Status == PurchaseOrderStatus.PartiallyReceived
            || order.Status == PurchaseOrderStatus.Settled;

    /// <summary>
    /// Virtual so EF can lazy-load; the totals above depend on it.
    /// </summary>
    public virtual ICollection<PurchaseOrderLine> Lines { get; set; } = new List<PurchaseOrderLine>();
}
