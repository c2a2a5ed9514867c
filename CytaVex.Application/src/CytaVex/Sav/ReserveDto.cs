using CytaVex.Chantier;
using CytaVex.Domain;

namespace CytaVex.Sav;

/// <summary>Vue à plat du Reserve pour la liste, avec le nom du lot.</summary>
public sealed class ReserveDto : IHasConcurrencyToken
{
    /// <summary>
    /// Concurrency token carried back on save so a stale edit can be detected.
    /// </summary>
    public byte[] RowVersion { get; set; } = null!;

    public Guid Id { get; set; }
    public string Number { get; set; } = string.Empty;

    public Guid PropertyId { get; set; }
    public string PropertyLabel { get; set; } = string.Empty;

    public Guid? ProjectId { get; set; }

    public Guid? ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;

    /// <summary>
    /// Location, OrderNumber and PlanHistory start null despite being non-nullable; they must be
    /// filled by mapping.
    /// </summary>
    public string Location { get; set; } = null!;
    public string Description { get; set; } = string.Empty;

    public ReserveSeverity Severity { get; set; }
    public ReserveStatus Status { get; set; }

    public DateTime? PlannedDate { get; set; }
    public Guid? AssignedSupplierId { get; set; }
    public string? AssignedSupplierName { get; set; }
    public string? AssignedTeam { get; set; }
    public decimal? ProvisionalCost { get; set; }

    /// <summary>Le bon de commande sur lequel le prestataire a chiffré son INTERVENTION — son coût provisionnel.</summary>
    public Guid? CostPurchaseOrderId { get; set; }

    /// <summary>
    /// Null until the real cost is recorded; EffectiveActualCost then stops falling back to
    /// OrderCost.
    /// </summary>
    public decimal? ActualCost { get; set; }

    /// <summary>Ce que la commande engagée a coûté.</summary>
    public decimal? OrderCost { get; set; }

    /// <summary>Le réel s'il a été constaté, sinon le coût de la commande déjà engagée.</summary>
    public decimal? EffectiveActualCost => ActualCost ?? OrderCost;

    public string OrderNumber { get; set; } = null!;

    public Guid? BeforePhotoId { get; set; }

    /// <summary>
    /// ReplanCount and IsReplanFlagged are precomputed with the list, not derived here.
    /// </summary>
    public int ReplanCount { get; set; }
    public bool IsReplanFlagged { get; set; }
    public string PlanHistory { get; set; } = null!;
    /// <summary>
    /// BuildAsync refuses to print an order unless this is true and the status is Assigned.
    /// </summary>
    public bool HasAssignee { get; set; }

    public DateTime? ResolvedDate { get; set; }
    public string? ResolutionNote { get; set; }
    public Guid? ResolutionPhotoId { get; set; }
    public string? RejectionReason { get; set; }

    public bool IsWaived { get; set; }
    public WarrantyKind? InvokedWarrantyKind { get; set; }
    public bool IsOutOfWarranty { get; set; }

    public DateTime CreationTime { get; set; }

    /// <summary>
    /// IsOpen, IsOverdue and AgeDays are computed values for the list, not stored fields.
    /// </summary>
    public bool IsOpen { get; set; }
    public bool IsOverdue { get; set; }
    public int AgeDays { get; set; }
}
