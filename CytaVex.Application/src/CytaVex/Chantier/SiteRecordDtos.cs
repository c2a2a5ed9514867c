using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>A reception of works as the site screen shows it.</summary>
public class ReceptionDto : EntityDto<Guid>
{
    public string Number { get; set; } = string.Empty;
    public CarrierRef? Carrier { get; set; }
    public ReceptionKind Kind { get; set; }
    public string Scope { get; set; }
    public DateTime Date { get; set; }
    public Guid? PvId { get; set; }
    public ReceptionStatus Status { get; set; }
    public DateTime? SignedAt { get; set; }
    public string ApprovalReason { get; set; }
    public Guid? RectifiesId { get; set; }
    public DateTime? WarrantyParfaitAchevementUntil { get; set; }
    public DateTime? WarrantyBonFonctionnementUntil { get; set; }
    public DateTime? WarrantyDecennaleUntil { get; set; }
    public string ArchivePath { get; set; }
    public bool IsSigned { get; set; }

    /// <summary>Retentions released by the signature, counted in purchase orders.</summary>
    public int ReleasedOrderCount { get; set; }
}

/// <summary>Creates (empty Id) or updates a draft reception.</summary>
public class SaveReceptionDto : EntityDto<Guid>
{
    public CarrierRef? Carrier { get; set; }
    public ReceptionKind Kind { get; set; }
    public string Scope { get; set; }
    public DateTime Date { get; set; } = DateTime.Today;
    public Guid? PvId { get; set; }
}

/// <summary>The company's warranty durations; the defaults are the legal ones.</summary>
public class ReceptionPolicyDto
{
    public int ParfaitAchevementMonths { get; set; } = 12;
    public int BonFonctionnementMonths { get; set; } = 24;
    public int DecennaleYears { get; set; } = 10;
    public int MinGapMonths { get; set; } = 12;
    public int RetentionReleaseMonths { get; set; } = 12;
}

/// <summary>Minutes of a site meeting.</summary>
public class SitePvDto : EntityDto<Guid>
{
    public string Number { get; set; } = string.Empty;
    public CarrierRef? Carrier { get; set; }
    public DateTime? Date { get; set; }
    public string Subject { get; set; }
    public string Attendees { get; set; }
    public List<SitePvPointDto> Points { get; set; } = new();
}

public class SitePvPointDto
{
    public string Text { get; set; } = string.Empty;
    public bool IsDecision { get; set; }
}

/// <summary>Creates (empty Id) or updates the minutes of a site meeting.</summary>
public class SaveSitePvDto : EntityDto<Guid>
{
    public CarrierRef Carrier { get; set; }
    public DateTime Date { get; set; } = DateTime.Today;
    public string Subject { get; set; }
    public string Attendees { get; set; }
    public List<SitePvPointDto> Points { get; set; } = new();
}

/// <summary>One day of the site journal with its lines.</summary>
public class SiteJournalDto : EntityDto<Guid>
{
    public CarrierRef Carrier { get; set; }
    public string SiteName { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public string Weather { get; set; }
    public decimal HeadCount { get; set; }
    public string Notes { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string ClosedBy { get; set; }
    public List<SiteJournalLineDto> Lines { get; set; } = new();

    public IEnumerable<SiteJournalLineDto> Works => Lines.Where(line => line.Kind == SiteJournalLineKind.Work);
    public IEnumerable<SiteJournalLineDto> Incidents => Lines.Where(line => line.Kind == SiteJournalLineKind.Incident);
}

public class SiteJournalLineDto
{
    public SiteJournalLineKind Kind { get; set; }
    public string Text { get; set; } = string.Empty;
}

/// <summary>One cost or revenue piece behind a site's analytics figures.</summary>
public class AnalyticsPieceDto
{
    public Guid Id { get; set; }
    public string Label { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}

/// <summary>
/// Budget, committed, invoiced and paid amounts of one phase. The gap is the budget left after
/// the committed amount; negative means the phase overruns.
/// </summary>
public class PhaseBudgetRowDto
{
    public Guid PhaseId { get; set; }
    public string PhaseName { get; set; } = string.Empty;
    public int Order { get; set; }
    public decimal? Budget { get; set; }
    public decimal Committed { get; set; }
    public decimal Invoiced { get; set; }
    public decimal Paid { get; set; }
    public int OrderCount { get; set; }

    public decimal? Gap => Budget is { } budget ? budget - Committed : null;
    public double? GapPercent => Budget is { } budget && budget != 0 ? (double)((budget - Committed) / budget * 100) : null;
    public bool IsOverrun => Gap is < 0;
}

public class ConstructionTemplatePhaseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Order { get; set; }
    public decimal Weight { get; set; }
    public int DurationDays { get; set; }
}
