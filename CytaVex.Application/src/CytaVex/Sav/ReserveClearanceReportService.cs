/*
 * Builds a French clearance report of resolved reserves over a date range, for a whole project or
 * a single lot. BuildAsync and OpenAsync both go through BuildBothAsync, which loads the project
 * and filters the resolved reserves. It then works out the scope label and the buyer list and
 * hands everything to RenderAsync. BuildAsync returns only the data and HTML. OpenAsync also
 * archives the HTML under the key from FileKeyFor and then opens the rendered document.
 */
using System.Linq.Expressions;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Sav;

public class ReserveClearanceReportService(
    IReserveAppService reserves,
    IRepository<Project, Guid> projects,
    IDocumentRenderer renderer,
    IDocumentOutput output,
    IFilesService files,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), IReserveClearanceReportService
{
    private readonly IReserveAppService _reserves = reserves;
    private readonly IRepository<Project, Guid> _projects = projects;
    private readonly IDocumentRenderer _renderer = renderer;
    private readonly IDocumentOutput _output = output;
    private readonly IFilesService _files = files;

    /// <summary>
    /// The key uses the lot id when one is given, otherwise the project id, as 32 hex digits
    /// without hyphens, followed by both dates as yyyyMMdd. The same scope and range therefore
    /// always give the same key.
    /// </summary>
    public static string FileKeyFor(ClearanceReportRequestDto request)
    {
        return $"pv-levee-{(request.PropertyId ?? request.ProjectId):N}-{request.From:yyyyMMdd}-{request.To:yyyyMMdd}";
    }

    public async Task<ClearanceReportDto> BuildAsync(ClearanceReportRequestDto request)
    {
        var (report, _) = await BuildBothAsync(request);
        return report;
    }

    private async Task<(ClearanceReportDto Report, DocumentResult Document)> BuildBothAsync(ClearanceReportRequestDto request)
    {
        // FirstAsync throws when no project has the requested id.
        var project = await _projects.GetAll().FirstAsync(p => p.Id == request.ProjectId);

        var all = await _reserves.GetAsync(new ReserveFilterDto { Status = ReserveStatus.Resolved });

        // Reserves with an empty PropertyId are dropped. The range is compared on the date part
        // only, so both ends are inclusive whatever the time of day in From and To.
        var resolved = all
            .Where(r => r.PropertyId != Guid.Empty)
            .Where(r => r.ResolvedDate is { } d
                        && d.Date >= request.From.Date
                        && d.Date <= request.To.Date)
            .ToList();

        var isLot = request.PropertyId is not null;

        if (isLot)
        {
            resolved = resolved.Where(r => r.PropertyId == request.PropertyId).ToList();
        }

        // For a lot, the label is the first non-blank property label among the kept reserves. It
        // falls back to "ce lot" when no reserve matched.
        var scopeLabel = isLot
            ? resolved.Select(r => r.PropertyLabel).FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? "ce lot"
            : project.Name;

        // Names are de-duplicated ignoring case under the current culture, so "ABC" and "abc"
        // count as one buyer.
        var clients = resolved
            .Select(r => r.ClientName)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        var document = await RenderAsync(project.Name, scopeLabel, isLot, clients, request.From, request.To, resolved);

        return (new ClearanceReportDto { Html = document.Html, ScopeLabel = scopeLabel, Reserves = resolved }, document);
    }

    public async Task<ClearanceReportDto> OpenAsync(ClearanceReportRequestDto request)
    {
        var (report, document) = await BuildBothAsync(request);

        // The archived file is attached to the lot when one is requested, otherwise to the
        // project.
        var owner = request.PropertyId is not null
            ? (Module.Property, request.PropertyId.Value)
            : (Module.Project, request.ProjectId);

        var title = $"PV de levée de réserves {report.ScopeLabel} {request.From:dd/MM/yyyy}–{request.To:dd/MM/yyyy}".Trim();

        var file = await _files.ArchiveGeneratedAsync(
            FileKeyFor(request),
            owner.Item1,
            owner.Item2,
            "ClearanceReport",
            title,
            content: System.Text.Encoding.UTF8.GetBytes(report.Html),
            contentType: ".html");

        // FileId is set only here, so reports returned by BuildAsync keep it null.
        report.FileId = file.Id;

        // Opening comes after archiving, so an archive failure leaves nothing opened.
        await _output.OpenAsync(document);

        return report;
    }

    private async Task<DocumentResult> RenderAsync(
        string projectName,
        string scopeLabel,
        bool isLot,
        IReadOnlyList<string> clients,
        DateTime from,
        DateTime to,
        IReadOnlyList<ReserveDto> resolved)
    {
        // ScopeKey is "unit" for a lot and "scope" for a project. BuyersKey is "buyer" for zero or
        // one distinct name and "buyers" for two or more.
        var model = new ClearanceReport
        {
            ProjectName = projectName,
            From = FrenchTypography.ShortDate(from),
            To = FrenchTypography.ShortDate(to),
            ScopeKey = isLot ? "unit" : "scope",
            ScopeLabel = scopeLabel,
            BuyersKey = clients.Count > 1 ? "buyers" : "buyer",
            Buyers = string.Join(", ", clients),
            ClearedCount = resolved.Count,
            Reserves = resolved.Select(reserve => new ClearedReserve(
                    reserve.Number,
                    reserve.PropertyLabel,
                    reserve.Description,
                    reserve.Location,
                    FrenchTypography.ShortDate(reserve.CreationTime),
                    FrenchTypography.ShortDate(reserve.ResolvedDate, ""),
                    reserve.ResolutionNote))
                .ToList()
        };

        return await _renderer.RenderAsync("clearance-report", model, Language.Fr, "pv-levee-" + scopeLabel);
    }
}
