using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Lists;
using CytaVex.Purchases;

namespace CytaVex.Chantier;

public sealed class MilestoneOrderDto
{
    public Guid Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public string SupplierName { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public decimal TotalInclTax { get; set; }
    /// <summary>
    /// Whether this order is already attached to the milestone being viewed.
    /// </summary>
    public bool IsLinked { get; set; }
}

public sealed class MilestoneInstalmentDto
{
    public Guid Id { get; set; }
    public Guid? ApartmentId { get; set; }
    public string ApartmentLabel { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
    /// <summary>
    /// Share of the sale price called by this instalment, as stored on the schedule.
    /// </summary>
    public double Percentage { get; set; }
    public decimal? Amount { get; set; }
    /// <summary>
    /// Null until the milestone is reached; IsAwaiting depends on this.
    /// </summary>
    public DateTime? DueDate { get; set; }
    public int PaymentTermDays { get; set; }
    public bool IsPaid { get; set; }

    /// <summary>La date se calcule à l'atteinte du jalon : l'échéance n'est
    /// pas encore « exigible » tant que ça n'est pas arrivé. À lire autrement
    /// qu'« en retard ».</summary>
    public bool IsAwaiting => DueDate is null;

    /// <summary>
    /// Whether this instalment is already tied to the milestone being viewed.
    /// </summary>
    public bool IsLinked { get; set; }
}

public sealed partial class ConstructionMilestoneDto
{
    public Guid Id { get; set; }
    public Guid PhaseId { get; set; }
    public string PhaseName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Compared by day only in IsOverdue, so a milestone planned for today is not overdue until
    /// tomorrow.
    /// </summary>
    public DateTime PlannedDate { get; set; }
    public DateTime? ReachedDate { get; set; }

    public bool IsReached => ReachedDate.HasValue;

    /// <summary>Pas encore atteint alors que la date prévue est passée.
    /// Pas d'alerte une fois le jalon acquis.</summary>
    public bool IsOverdue => !IsReached && PlannedDate.Date < DateTime.Today;
    public CarrierRef? Carrier { get; set; }
}

public sealed class ConstructionOrderDto
{
    public Guid Id { get; set; }
    public string? Number { get; set; }
    public decimal TotalInclTax { get; set; }
    public decimal InvoicedTotal { get; set; }
    public PurchaseOrderStatus Status { get; set; }
}

public sealed class ConstructionProgressDto
{
    public string SiteName { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public CarrierRef? Carrier { get; set; }
    /// <summary>
    /// Aggregate progress over the site's phases; PhaseCount and LatePhaseCount are counted over
    /// the same set.
    /// </summary>
    public decimal ProgressPercent { get; set; }
    public int PhaseCount { get; set; }
    public int LatePhaseCount { get; set; }
    /// <summary>
    /// Null when no milestone is left to reach; NextMilestoneName follows the same rule.
    /// </summary>
    public DateTime? NextMilestoneDate { get; set; }
    public string? NextMilestoneName { get; set; }
    public int OpenTaskCount { get; set; }
}

public sealed class ConstructionTaskDto : IHasConcurrencyToken
{
    public Guid Id { get; set; }
    public Guid PhaseId { get; set; }
    public string PhaseName { get; set; } = string.Empty;
    public string SiteName { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public long? AssigneeUserId { get; set; }
    public string? AssigneeName { get; set; }
    public Guid? SupplierId { get; set; }
    public string? SupplierName { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public ConstructionTaskPriority Priority { get; set; }
    public ConstructionTaskStatus Status { get; set; }
    public string? CancelReason { get; set; }
    public DateTime CreationTime { get; set; }
    public CarrierRef? Carrier { get; set; }

    /// <summary>Tâches que celle-ci attend, dont l'état — sert à afficher le
    /// blocage sans aller-retour.</summary>
    public List<ConstructionBlockerDto> Blockers { get; set; } = [];

    /// <summary>A au moins une dépendance non terminée : cette tâche attend
    /// avant d'être lancée.</summary>
    public bool IsBlocked => Blockers.Any(b => !b.IsDone);

    /// <summary>Titres des tâches non terminées, prêts à lire.</summary>
    public string BlockingTitles =>
        string.Join(", ", Blockers.Where(b => !b.IsDone).Select(b => b.Title));

    /// <summary>
    /// Traçabilité du dernier imprévu accepté. Null si la dernière transition
    /// n'a pas été forcée.
    /// </summary>
    public string? DependencyOverrideReason { get; set; }
    /// <summary>
    /// Set together with DependencyOverrideReason; IsForced reads only the reason, so the three
    /// must be cleared together.
    /// </summary>
    public DateTime? DependencyOverrideAt { get; set; }
    public string? DependencyOverrideBy { get; set; }
    public bool IsForced => DependencyOverrideReason is not null;

    /// <summary>Done by a supplier rather than in-house.</summary>
    public bool IsSubcontracted => SupplierId.HasValue;

    /// <summary>The tasks this one waits for.</summary>
    public List<Guid> BlockedByTaskIds => Blockers.Select(b => b.Id).ToList();

    /// <summary>
    /// Concurrency token sent back on update so a stale copy of the task is rejected.
    /// </summary>
    public byte[]? RowVersion { get; set; }
}

/// <summary>Ce qui est affiché d'une tâche tant qu'elle attend.</summary>
public sealed class ConstructionBlockerDto
{
    public Guid Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string PhaseName { get; set; } = string.Empty;
    public ConstructionTaskStatus Status { get; set; }

    /// <summary>Terminée ou annulée : ce blocage ne tient plus la tâche.</summary>
    public bool IsDone => Status is ConstructionTaskStatus.Completed or ConstructionTaskStatus.Cancelled;
}

/// <summary>
/// Ce que la phase coûte côté achat — un engagement (commandé) à aujourd'hui,
/// distinct de la facturation et du décaissement.
/// </summary>
public sealed class ConstructionCostDto
{
    /// <summary>
    /// Ordered amounts including tax, which can exceed what is invoiced or paid at any moment.
    /// </summary>
    public decimal CommittedInclTax { get; set; }
    public decimal InvoicedTotal { get; set; }
    public decimal PaidTotal { get; set; }
    /// <summary>Nombre de commandes distinctes — le montant à lui seul ne dit pas s'il
    /// résume une commande ou une dizaine.</summary>
    public int OrderCount { get; set; }

    /// <summary>
    /// A phase with orders summing to zero still counts as committed; a zero amount alone does not
    /// mean no orders.
    /// </summary>
    public bool HasCommitment => OrderCount > 0;
}

public sealed class PagedConstructionTaskRequestDto : ISortedRequest
{
    public int SkipCount { get; set; }
    /// <summary>
    /// Page size defaults to 50 when the caller sets none.
    /// </summary>
    public int MaxResultCount { get; set; } = 50;

    public CarrierRef? Carrier { get; set; }
    public Guid? PhaseId { get; set; }
    public long? AssigneeUserId { get; set; }
    public ConstructionTaskStatus? Status { get; set; }
    public string? Search { get; set; }
    /// <summary>
    /// Free key for sorting; how it maps to columns is decided by the query that reads it.
    /// </summary>
    public string? SortKey { get; set; }
    public bool SortDescending { get; set; }
}

/// <summary>
/// Résultat d'une passe d'avancement : les tâches ouvertes.
/// </summary>
public sealed class PhaseProgressResultDto
{
    /// <summary>
    /// Only tasks still open after the pass are listed here.
    /// </summary>
    public List<ConstructionTaskDto> OpenTasks { get; set; } = [];
}
