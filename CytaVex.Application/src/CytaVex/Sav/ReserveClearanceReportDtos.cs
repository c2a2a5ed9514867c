/*
 * Carries a clearance report request (project, optional lot, date range) and its result: rendered
 * HTML, scope label, listed reserves and an optional archived file id.
 */
namespace CytaVex.Sav;

public sealed class ClearanceReportRequestDto
{
    public Guid ProjectId { get; set; }

    public Guid? PropertyId { get; set; }

    public DateTime From { get; set; }

    public DateTime To { get; set; }
}

public sealed class ClearanceReportDto
{
    public Guid? FileId { get; set; }

    public string Html { get; set; } = string.Empty;

    public string ScopeLabel { get; set; } = string.Empty;

    public List<ReserveDto> Reserves { get; set; } = [];
}
