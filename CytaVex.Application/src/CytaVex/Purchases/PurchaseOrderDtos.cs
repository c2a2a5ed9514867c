using CytaVex.Allocations;
using CytaVex.Carriers;
using CytaVex.Cashiers;
using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Purchases;

/// <summary>
/// Ligne de commande vue par l'interface : montants déjà calculés au bon arrondi (2
/// décimales, arrondi au plus loin de zéro).
/// </summary>
public sealed class PurchaseOrderLineDto
{
    public Guid? Id { get; set; }

    public string Designation { get; set; } = string.Empty;

    public decimal Quantity { get; set; } = 1m;

    public string? Unit { get; set; }

    public decimal UnitPrice { get; set; }

    /// <summary>
    /// A whole percentage, divided by 100m below, so 19 means 19 %. The default applies to every
    /// new line unless the screen sets another rate.
    /// </summary>
    public int VatRate { get; set; } = 19;

    /// <summary>
    /// Rounded to 2 decimals with midpoints away from zero, so 2.5 × 1.01 = 2.525 gives 2.53, not
    /// the banker's 2.52. Each line is rounded on its own before any total is summed.
    /// </summary>
    public decimal AmountExclTax => Math.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Tax is figured on the already rounded base, not on Quantity * UnitPrice, so line and order
    /// totals add up exactly. Example: 100.00 at 19 % gives 19.00.
    /// </summary>
    public decimal VatAmount => Math.Round(AmountExclTax * VatRate / 100m, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// No further rounding is needed here, since both parts already have 2 decimals.
    /// </summary>
    public decimal AmountInclTax => AmountExclTax + VatAmount;
}

/// <summary>
/// Bon de commande vu par l'interface.
/// </summary>
public sealed class PurchaseOrderDto
{
    public Guid Id { get; set; }

    public string? Number { get; set; }

    public PurchaseOrderStatus Status { get; set; }

    public Guid? ProjectId { get; set; }

    /// <summary>Dénormalisé à l'écran pour ne pas résoudre l'identifiant côté client.</summary>
    public string? ProjectName { get; set; }

    public string? CarrierType { get; set; }

    public Guid? CarrierId { get; set; }

    public Guid SupplierId { get; set; }

    public string? SupplierName { get; set; }

    public string Subject { get; set; } = string.Empty;

    public decimal RetentionPercent { get; set; }

    public RetentionBasis RetentionBasis { get; set; }

    public string? ExecutionDelay { get; set; }

    public decimal SettlementTolerance { get; set; }

    /// <summary>L'engagement amendé.</summary>
    public Guid? AmendmentOfId { get; set; }

    /// <summary>Dénormalisé, comme <c>ProjectName</c> : l'écran n'a pas à résoudre l'id.</summary>
    public string? AmendmentOfNumber { get; set; }

    public Guid? FrameworkContractId { get; set; }

    public string? FrameworkContractNumber { get; set; }

    /// <summary>
    /// Imputation analytique — sous-budget de porteur ou centre de coûts.
    /// </summary>
    public AllocationRef? Allocation { get; set; }

    public string? AllocationName { get; set; }

    public decimal InvoicedTotal { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime? SentAt { get; set; }

    public string? CancellationReason { get; set; }

    public string? Notes { get; set; }

    public decimal TotalExclTax { get; set; }

    public decimal TotalVat { get; set; }

    public decimal TotalInclTax { get; set; }

    public decimal RetentionAmount { get; set; }

    public List<string> AmendmentNumbers { get; set; } = [];

    /// <summary>
    /// Holds the cumulative amount across amendments, unlike TotalInclTax, which covers this order
    /// only.
    /// </summary>
    public decimal CumulatedTotalInclTax { get; set; }

    public List<PurchaseOrderLineDto> Lines { get; set; } = [];
}

/// <summary>
/// Création d'un bon de commande.
/// </summary>
public sealed class CreatePurchaseOrderDto
{
    public Guid? Id { get; set; }

    /// <summary>Le porteur, en couple. Prime sur <c>ProjectId</c>.</summary>
    public CarrierRef? Carrier { get; set; }

    /// <summary>
    /// A défaut de <c>Carrier</c>, le projet sert de porteur.
    /// </summary>
    public Guid ProjectId { get; set; }

    /// <summary>Le porteur effectif : <c>Carrier</c>, sinon <c>ProjectId</c> s'il n'est pas vide.</summary>
    public CarrierRef? EffectiveCarrier =>
        Carrier ?? (ProjectId != Guid.Empty ? new CarrierRef("promotion", ProjectId) : null);

    public Guid SupplierId { get; set; }

    public Guid? FrameworkContractId { get; set; }

    /// <summary>Imputation analytique — le sous-budget de porteur ou le centre de coûts.</summary>
    public AllocationRef? Allocation { get; set; }

    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// New orders hold back 5 % by default. Clients that want no retention must send 0 explicitly.
    /// </summary>
    public decimal RetentionPercent { get; set; } = 5m;

    public RetentionBasis RetentionBasis { get; set; }

    public string? ExecutionDelay { get; set; }

    public decimal SettlementTolerance { get; set; }

    /// <summary>
    /// Non nul, la commande <b>amende</b> l'engagement désigné plutôt que de le doubler.
    /// </summary>
    public Guid? AmendmentOfId { get; set; }

    public Guid? ConstructionTaskId { get; set; }

    public string? Notes { get; set; }

    public List<PurchaseOrderLineDto> Lines { get; set; } = [];
}

/// <summary>
/// Page d'un annuaire transversal des commandes (filtres projet / fournisseur / statut).
/// </summary>
public sealed class PagedPurchaseOrderRequestDto : ISortedRequest
{
    public string? SortKey { get; set; }
    public bool SortDescending { get; set; }

    /// <summary>
    /// 25 lignes par page par défaut.
    /// </summary>
    public int MaxResultCount { get; set; } = 25;
    public int SkipCount { get; set; }

    public PurchaseOrderStatus? Status { get; set; }

    public Guid? ProjectId { get; set; }

    public CarrierRef? Carrier { get; set; }

    public Guid? SupplierId { get; set; }

    public string? Search { get; set; }
}

/// <summary>
/// Engagement d'un projet : montant engagé, facturé et reste à facturer.
/// </summary>
public sealed class ProjectCommitmentDto
{
    /// <summary>Au TTC.</summary>
    public decimal CommittedInclTax { get; set; }

    public decimal InvoicedTotal { get; set; }

    /// <summary>
    /// Derived, never stored. It goes negative when invoicing exceeds the committed amount, and it
    /// is not clamped to zero.
    /// </summary>
    public decimal RemainingToInvoice => CommittedInclTax - InvoicedTotal;

    public int OrderCount { get; set; }
}

/// <summary>
/// Totaux d'un fournisseur : engagé et facturé.
/// </summary>
public sealed class SupplierOrderTotalsDto
{
    public decimal Committed { get; set; }

    public decimal Invoiced { get; set; }
}

/// <summary>
/// Engagement d'un fournisseur sur <b>un porteur</b>, regroupé par fournisseur.
/// </summary>
public sealed class CarrierSupplierTotalsDto
{
    public Guid SupplierId { get; set; }

    public string SupplierName { get; set; } = string.Empty;

    public int OrderCount { get; set; }

    public decimal Committed { get; set; }

    public decimal Invoiced { get; set; }
}

/// <summary>
/// Une échéance, aplatie avec sa commande.
/// </summary>
public sealed class SupplierDueRowDto
{
    public Guid Id { get; set; }

    public Guid SupplierId { get; set; }

    public string SupplierName { get; set; } = string.Empty;

    public Guid? PurchaseOrderId { get; set; }

    public string? OrderNumber { get; set; }

    public string? AllocationName { get; set; }

    /// <summary>
    /// Sous-budget ou centre de coûts de la commande.
    /// </summary>
    public AllocationRef? Allocation { get; set; }

    public SupplierDueKind Kind { get; set; }

    public string Label { get; set; } = string.Empty;

    public DateTime DueDate { get; set; }

    public decimal Amount { get; set; }

    public decimal PaidAmount { get; set; }

    public decimal Remaining { get; set; }

    public DueAging Aging { get; set; }

    public int DaysLate { get; set; }
}

/// <summary>
/// Échéancier d'un porteur : les échéances et les cumuls ouvert et en retard.
/// </summary>
public sealed class SupplierDueScheduleDto
{
    public decimal OpenTotal { get; set; }

    public decimal OverdueTotal { get; set; }

    public List<SupplierDueRowDto> Dues { get; set; } = [];
}

/// <summary>
/// Une ligne de la balance âgée fournisseurs, par tranche d'âge.
/// </summary>
public sealed class SupplierAgedRowDto
{
    public Guid SupplierId { get; set; }

    public string SupplierName { get; set; } = string.Empty;

    public decimal Current { get; set; }

    public decimal Days60 { get; set; }

    public decimal Days90 { get; set; }

    public decimal Older { get; set; }

    /// <summary>
    /// Derived from the four age buckets, so it always equals their sum. Example: 100 + 50 + 0 + 25
    /// gives 175.
    /// </summary>
    public decimal Total => Current + Days60 + Days90 + Older;
}

/// <summary>
/// Création d'une échéance hors commande.
/// </summary>
public sealed class CreateAdHocDueDto
{
    public Guid SupplierId { get; set; }

    public Guid? ProjectId { get; set; }

    /// <summary>
    /// Le porteur, en couple. Prime sur <c>ProjectId</c>, comme
    /// <c>CreatePurchaseOrderDto.EffectiveCarrier</c>.
    /// </summary>
    public CarrierRef? Carrier { get; set; }

    /// <summary>Le porteur effectif : <c>Carrier</c>, sinon <c>ProjectId</c> s'il est renseigné.</summary>
    public CarrierRef? EffectiveCarrier =>
        Carrier ?? (ProjectId is { } p ? new CarrierRef("promotion", p) : null);

    /// <summary>Imputation analytique — le sous-budget de porteur ou le centre de coûts.</summary>
    public AllocationRef? Allocation { get; set; }

    public string Label { get; set; } = string.Empty;

    public decimal Amount { get; set; }

    /// <summary>
    /// Evaluated once per instance, at construction, from the server's local clock. The time part
    /// is dropped, so comparisons against due dates work by day.
    /// </summary>
    public DateTime DueDate { get; set; } = DateTime.Now.Date;

    public Guid? AccountId { get; set; }

    /// <summary>Taux TVA en %.</summary>
    public int VatRate { get; set; }
}

public sealed class PayDueDto
{
    public Guid DueId { get; set; }

    public decimal Amount { get; set; }

    public CytaVex.Cashiers.CashierType Method { get; set; }

    /// <summary>
    /// Same local-date default as the other creation shapes. The date is set when the object is
    /// created, not when the payment is processed.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Now.Date;

    /// <summary>Référence opérateur (N° chèque, virement).</summary>
    public string? Reference { get; set; }
}

/// <summary>
/// Issue d'un règlement fournisseur.
/// </summary>
public sealed class PayDueResultDto
{
    public bool Executed { get; set; }

    public Guid PaymentId { get; set; }
}

public sealed class SaveWorkSituationDto : IHasConcurrencyToken
{
    /// <summary>
    /// The concurrency token from the last read, sent back as it came. Null fits a new statement,
    /// which has no prior version.
    /// </summary>
    public byte[]? RowVersion { get; set; }

    /// <summary>Null pour une nouvelle situation, l'identifiant à la modification.</summary>
    public Guid? Id { get; set; }

    public Guid PurchaseOrderId { get; set; }

    /// <summary>
    /// Same local-date default as the other creation shapes. The date is set when the object is
    /// created, not when the statement is saved.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Now.Date;

    /// <summary>Cumul d'avancement en %.</summary>
    public decimal CumulativePercent { get; set; }

    public bool IsRectificative { get; set; }

    public string? Reason { get; set; }
}

public sealed class WorkSituationDto
{
    public Guid Id { get; set; }

    public Guid PurchaseOrderId { get; set; }

    public int Number { get; set; }

    public DateTime Date { get; set; }

    public decimal CumulativePercent { get; set; }

    public bool IsRectificative { get; set; }

    public string? Reason { get; set; }

    public decimal CumulativeAmount { get; set; }

    public decimal Amount { get; set; }

    public decimal VatAmount { get; set; }

    public decimal Retention { get; set; }

    public decimal NetPayable { get; set; }

    public WorkSituationStatus Status { get; set; }

    public DateTime? ValidatedAt { get; set; }
}

/// <summary>
/// Synthèse de la retenue d'un marché.
/// </summary>
public sealed class RetentionSummaryDto
{
    public decimal RetainedTotal { get; set; }

    /// <summary>Null sans réception.</summary>
    public DateTime? FinalAcceptanceDate { get; set; }

    public DateTime? ReleaseDueDate { get; set; }
}

/// <summary>
/// Une ligne par marché portant une retenue.
/// </summary>
public sealed class HeldRetentionDto
{
    public Guid PurchaseOrderId { get; set; }

    public string OrderNumber { get; set; } = string.Empty;

    public Guid SupplierId { get; set; }

    public string SupplierName { get; set; } = string.Empty;

    public CarrierRef? Carrier { get; set; }

    public string? ProjectName { get; set; }

    public decimal RetainedTotal { get; set; }

    public DateTime? FinalAcceptanceDate { get; set; }

    public DateTime? ReleaseDueDate { get; set; }

    public bool HasReleaseDue { get; set; }

    public decimal ReleasedAmount { get; set; }
}
