using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Carriers;
using CytaVex.Company;

namespace CytaVex.Chantier;

/// <summary>A task that cannot start before another one is done.</summary>
[Table("ConstructionTaskDependencies", Schema = "chantier")]
public class ConstructionTaskDependency : CompanyEntityBase<Guid>
{
    public Guid TaskId { get; set; }
    public Guid BlockedByTaskId { get; set; }
}

/// <summary>One day of the site journal: weather, head count, the works and incidents.</summary>
[Table("SiteJournals", Schema = "chantier")]
public class SiteJournal : CompanyEntityBase<Guid>
{
    [StringLength(50)]
    public string? CarrierType { get; set; }
    public Guid? CarrierId { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
    }

    public DateTime Date { get; set; }
    public string? Weather { get; set; }
    public decimal HeadCount { get; set; }
    public string? Notes { get; set; }
    public bool IsClosed { get; set; }
    public string? ClosedBy { get; set; }
    public DateTime? ClosedAt { get; set; }

    public virtual List<SiteJournalLine> Lines { get; set; } = new();
}

[Table("SiteJournalLines", Schema = "chantier")]
public class SiteJournalLine : CompanyEntityBase<Guid>
{
    public Guid JournalId { get; set; }
    public SiteJournalLineKind Kind { get; set; }
    public int Rank { get; set; }
    public string Text { get; set; } = string.Empty;
}

/// <summary>A dated photo of a phase's progress, pointing at the stored file.</summary>
[Table("PhaseProgressPhotos", Schema = "chantier")]
public class PhaseProgressPhoto : CompanyEntityBase<Guid>
{
    public Guid PhaseId { get; set; }
    public Guid FileId { get; set; }
    public DateTime TakenOn { get; set; }
    public string? Caption { get; set; }
}

/// <summary>Minutes of a site meeting, with its numbered points and decisions.</summary>
[Table("SitePvs", Schema = "chantier")]
public class SitePv : CompanyEntityBase<Guid>
{
    [StringLength(50)]
    public string? CarrierType { get; set; }
    public Guid? CarrierId { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
    }

    public string Number { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public string? Subject { get; set; }
    public string? Attendees { get; set; }

    public virtual List<SitePvPoint> Points { get; set; } = new();
}

[Table("SitePvPoints", Schema = "chantier")]
public class SitePvPoint : CompanyEntityBase<Guid>
{
    public Guid PvId { get; set; }
    public int Rank { get; set; }
    public string Text { get; set; } = string.Empty;
    public bool IsDecision { get; set; }
}

/// <summary>An article of the site stock (material, consumable).</summary>
[Table("StockArticles", Schema = "chantier")]
public class StockArticle : CompanyEntityBase<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string? Family { get; set; }
    public string? Unit { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// A stock movement of one article on one carrier: an entry, a consumption (optionally charged
/// to a phase), one side of a transfer (LinkedMovementId points at the other) or an adjustment.
/// </summary>
[Table("StockMovements", Schema = "chantier")]
public class StockMovement : CompanyEntityBase<Guid>
{
    [StringLength(50)]
    public string? CarrierType { get; set; }
    public Guid? CarrierId { get; set; }
    public Guid ArticleId { get; set; }
    public StockMovementKind Kind { get; set; }
    public DateTime Date { get; set; }

    /// <summary>Signed: positive in, negative out.</summary>
    public decimal Quantity { get; set; }
    public decimal UnitCost { get; set; }
    public Guid? PhaseId { get; set; }
    public Guid? LinkedMovementId { get; set; }
    public string? Reason { get; set; }
    public string? AuthorizedBy { get; set; }
    public string? Note { get; set; }
}

/// <summary>A fraction of an employee's day spent on a carrier (and phase).</summary>
[Table("TimeEntries", Schema = "chantier")]
public class TimeEntry : CompanyEntityBase<Guid>
{
    public Guid EmployeeId { get; set; }
    public DateTime Date { get; set; }

    [StringLength(50)]
    public string? CarrierType { get; set; }
    public Guid? CarrierId { get; set; }
    public Guid? PhaseId { get; set; }

    /// <summary>Share of the day, 0.5 or 1.</summary>
    public decimal Fraction { get; set; }

    /// <summary>The employee's daily cost on that date, frozen when the entry is written.</summary>
    public decimal DailyCostAtDate { get; set; }

    /// <summary>Why an entry of a locked week was corrected, and by whom.</summary>
    public string? Reason { get; set; }
    public string? AuthorizedBy { get; set; }
}

/// <summary>A week of time sheets closed to edits.</summary>
[Table("TimeSheetLocks", Schema = "chantier")]
public class TimeSheetLock : CompanyEntityBase<Guid>
{
    public DateTime WeekStart { get; set; }
    public DateTime LockedAt { get; set; }
    public string? LockedBy { get; set; }
}

/// <summary>
/// Reception of the works (provisional or final): once signed it starts the legal warranties.
/// </summary>
[Table("Receptions", Schema = "chantier")]
public class Reception : CompanyEntityBase<Guid>
{
    [StringLength(50)]
    public string? CarrierType { get; set; }
    public Guid? CarrierId { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
    }

    public string Number { get; set; } = string.Empty;
    public ReceptionKind Kind { get; set; }
    public ReceptionStatus Status { get; set; }
    public DateTime Date { get; set; }
    public string? Scope { get; set; }
    public Guid? PvId { get; set; }

    /// <summary>The reception this one rectifies, if any.</summary>
    public Guid? RectifiesId { get; set; }
    public string? ApprovalReason { get; set; }
    public DateTime? SignedAt { get; set; }
    public string? ArchivePath { get; set; }

    public DateTime? WarrantyParfaitAchevementUntil { get; set; }
    public DateTime? WarrantyBonFonctionnementUntil { get; set; }
    public DateTime? WarrantyDecennaleUntil { get; set; }

    [NotMapped]
    public bool IsSigned => SignedAt != null;

    public DateTime? WarrantyUntil(WarrantyKind kind) => kind switch
    {
        WarrantyKind.ParfaitAchevement => WarrantyParfaitAchevementUntil,
        WarrantyKind.BiennaleFonctionnement => WarrantyBonFonctionnementUntil,
        WarrantyKind.Decennale => WarrantyDecennaleUntil,
        _ => null,
    };
}

/// <summary>The company's warranty and reception rules, in months and years.</summary>
[Table("ReceptionPolicies", Schema = "chantier")]
public class ReceptionPolicy : CompanyEntityBase<Guid>
{
    public int ParfaitAchevementMonths { get; set; } = 12;
    public int BonFonctionnementMonths { get; set; } = 24;
    public int DecennaleYears { get; set; } = 10;

    /// <summary>Least time between the provisional and the final reception.</summary>
    public int MinGapMonths { get; set; } = 12;

    /// <summary>When retentions are released after the final reception.</summary>
    public int RetentionReleaseMonths { get; set; } = 12;
}
