using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Carriers;
using CytaVex.Company;

namespace CytaVex.Chantier;

/// <summary>
/// Chantier. Un chantier est porté par un projet (promotion) ou un bien à rénover (listing).
/// </summary>
[Table("ConstructionSites", Schema = "chantier")]
public class ConstructionSite : CompanyEntityBase<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }

    // Liaison au projet ou au bien porteur.
    public DateTime? LinkedAt { get; set; }
    public bool IsLinked => LinkedAt.HasValue;
    /// <summary>
    /// Both links are nullable and set independently, so a site may carry a project, a listing,
    /// both or neither.
    /// </summary>
    public Guid? LinkedProjectId { get; set; }
    public Guid? LinkedListingId { get; set; }
}

/// <summary>Phase d'un chantier. Porteur scalaire (projet / listing / chantier).</summary>
[Table("ConstructionPhases", Schema = "chantier")]
public class ConstructionPhase : CompanyEntityBase<Guid>
{
    public Guid? ProjectId { get; set; }

    public Guid? ListingId { get; set; }

    public Guid? SiteId { get; set; }

    /// <summary>« promotion » | « listing » | « site ».</summary>
    [StringLength(50)]
    public string? CarrierType { get; set; }
    /// <summary>Id du porteur.</summary>
    public Guid? CarrierId { get; set; }

    /// <summary>Porteur scalaire.</summary>
    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>
    /// Keeps the scalar carrier and the three typed ids in step: only the id matching Kind is set
    /// and the other two are cleared. For Kind "listing" with id X, ListingId becomes X and
    /// ProjectId and SiteId become null. A null carrier clears all five; an unknown Kind keeps
    /// CarrierType and CarrierId but clears all three typed ids.
    /// </summary>
    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
        // Comparisons are exact and case-sensitive, so "Promotion" matches none of the typed ids.
        ProjectId = carrier?.Kind == "promotion" ? carrier?.Id : null;
        ListingId = carrier?.Kind == "listing"   ? carrier?.Id : null;
        SiteId    = carrier?.Kind == "site"      ? carrier?.Id : null;
    }

    public int Order { get; set; }
    public decimal ProgressPercent { get; set; }
    public DateTime? PlannedStart { get; set; }
    public DateTime? PlannedEnd { get; set; }
    public decimal Weight { get; set; }
    [StringLength(500)]
    public string? ProgressCorrectionReason { get; set; }
    public decimal? Budget { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;
}

/// <summary>Jalon d'une phase. Porteur scalaire.</summary>
[Table("ConstructionMilestones", Schema = "chantier")]
public class ConstructionMilestone : CompanyEntityBase<Guid>
{
    /// <summary>
    /// The carrier is stored here as well as on the phase; nothing in this class keeps the two the
    /// same.
    /// </summary>
    public Guid PhaseId { get; set; }

    public Guid? ProjectId { get; set; }

    public Guid? ListingId { get; set; }

    public Guid? SiteId { get; set; }

    /// <summary>« promotion » | « listing » | « site ».</summary>
    [StringLength(50)]
    public string? CarrierType { get; set; }
    /// <summary>Id du porteur.</summary>
    public Guid? CarrierId { get; set; }

    /// <summary>Porteur scalaire.</summary>
    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>
    /// Same mapping as ConstructionPhase.SetCarrier; keep the three copies identical so that
    /// phases, milestones and tasks filter by the same ids.
    /// </summary>
    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
        ProjectId = carrier?.Kind == "promotion" ? carrier?.Id : null;
        ListingId = carrier?.Kind == "listing"   ? carrier?.Id : null;
        SiteId    = carrier?.Kind == "site"      ? carrier?.Id : null;
    }

    public DateTime PlannedDate { get; set; }
    public DateTime? ReachedDate { get; set; }

    /// <summary>The purchase order of the final costing billed on this milestone; not stored yet.</summary>
    [NotMapped]
    public Guid? ExitOrderId { get; set; }

    [NotMapped]
    public bool IsReached => ReachedDate.HasValue;

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;
}

/// <summary>Tâche d'un chantier. Porteur scalaire.</summary>
[Table("ConstructionTasks", Schema = "chantier")]
public class ConstructionTask : CompanyEntityBase<Guid>
{
    public Guid PhaseId { get; set; }

    public ConstructionPhase? Phase { get; set; }

    public Guid? ProjectId { get; set; }

    public Guid? ListingId { get; set; }

    public Guid? SiteId { get; set; }

    /// <summary>« promotion » | « listing » | « site ».</summary>
    [StringLength(50)]
    public string? CarrierType { get; set; }
    /// <summary>Id du porteur.</summary>
    public Guid? CarrierId { get; set; }

    /// <summary>Porteur scalaire.</summary>
    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>
    /// Same mapping as ConstructionPhase.SetCarrier; the kind strings must match exactly.
    /// </summary>
    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
        ProjectId = carrier?.Kind == "promotion" ? carrier?.Id : null;
        ListingId = carrier?.Kind == "listing"   ? carrier?.Id : null;
        SiteId    = carrier?.Kind == "site"      ? carrier?.Id : null;
    }

    [StringLength(2000)]
    public string? Description { get; set; }

    /// <summary>Utilisateur exécutant.</summary>
    public long? AssigneeUserId { get; set; }

    /// <summary>Prestataire exécutant. SupplierName = nom dénormalisé.</summary>
    public Guid? SupplierId { get; set; }

    [StringLength(200)]
    public string? SupplierName { get; set; }

    /// <summary>Vrai sauf si un utilisateur (AssigneeUserId) et un prestataire (SupplierId) sont tous deux renseignés.</summary>
    [NotMapped]
    public bool HasSingleExecutor => !AssigneeUserId.HasValue || !SupplierId.HasValue;

    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }

    [Required]
    [StringLength(300)]
    public string Title { get; set; } = string.Empty;

    public ConstructionTaskPriority Priority { get; set; } = ConstructionTaskPriority.Normal;
    public ConstructionTaskStatus Status { get; set; }
    [StringLength(500)]
    public string? CancelReason { get; set; }

    // Surcharge d'une contrainte de dépendance + audit.
    [StringLength(500)]
    public string? DependencyOverrideReason { get; set; }
    /// <summary>
    /// Reason, time and author of an override are separate nullable columns; nothing here forces
    /// them to be filled in together.
    /// </summary>
    public DateTime? DependencyOverrideAt { get; set; }
    [StringLength(100)]
    public string? DependencyOverrideBy { get; set; }

    /// <summary>Entrée d'agenda liée ; null tant que la tâche n'est pas liée à une entrée d'agenda.</summary>
    public Guid? AgendaEntryId { get; set; }
}

/// <summary>Commande liée à un jalon d'un chantier (référence purchaseOrderId).</summary>
[Table("ConstructionMilestoneOrders", Schema = "chantier")]
public class ConstructionMilestoneOrder : CompanyEntityBase<Guid>
{
    /// <summary>
    /// One row per milestone and purchase-order pair; nothing here prevents the same pair from
    /// appearing twice.
    /// </summary>
    public Guid MilestoneId { get; set; }
    public Guid PurchaseOrderId { get; set; }
}

/// <summary>
/// Gabarit de chantier : liste réutilisable de phases-types.
/// </summary>
[Table("ConstructionTemplates", Schema = "chantier")]
public class ConstructionTemplate : CompanyEntityBase<Guid>
{
    [Required, StringLength(120)]
    public string Name { get; set; } = string.Empty;
    [StringLength(300)]
    public string? Description { get; set; }
    /// <summary>Gabarit système.</summary>
    public bool IsSystem { get; set; }

    /// <summary>
    /// Starts empty, never null, so phases can be added right after construction.
    /// </summary>
    public ICollection<ConstructionTemplatePhase> Phases { get; set; } = new List<ConstructionTemplatePhase>();
}

/// <summary>Phase-type d'un gabarit.</summary>
[Table("ConstructionTemplatePhases", Schema = "chantier")]
public class ConstructionTemplatePhase : CompanyEntityBase<Guid>
{
    public Guid TemplateId { get; set; }
    public ConstructionTemplate? Template { get; set; }
    /// <summary>
    /// Order and Weight come over to ConstructionPhase when a template is applied; DurationDays has
    /// no matching field there and would have to be turned into PlannedStart and PlannedEnd.
    /// </summary>
    public int Order { get; set; }
    public decimal Weight { get; set; }
    public int DurationDays { get; set; }

    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;
}
