/*
 * Builds a project's building plan. GetAsync reads the project and its apartments, with bloc,
 * floor, status, size and owning client, and passes them to StackingPlan.Build, which produces the
 * grid and the counts. OpenPrintAsync runs GetAsync, then BuildDocumentAsync, archives the
 * rendered HTML under the project's file key, and only then opens the document. BuildDocumentAsync
 * converts the plan into the French building-plan print model.
 */
using CytaVex.Apartments;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects;

/// <summary>The <b>building plan</b> (plan d'immeuble): the project's flats by bloc and floor, each cell showing
///  the client the flat is sold to, or its size while nobody owns it.</summary>
/// <remarks>opening it saves the printed HTML onto the project's files under <see cref="FileKeyFor"/> before
///  showing it.</remarks>
public class StackingPlanService : AppServiceBase, IStackingPlanService
{
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IFilesService _files;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public StackingPlanService(
        IRepository<Apartment, Guid> apartments,
        IRepository<Project, Guid> projects,
        IFilesService files,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _apartments = apartments;
        _projects = projects;
        _files = files;
        _renderer = renderer;
        _output = output;
    }

    /// <summary>
    /// The "N" format writes the id as 32 hex digits without hyphens, so each project always maps
    /// to the same archive key.
    /// </summary>
    public static string FileKeyFor(Guid projectId) => $"plan-immeuble-{projectId:N}";

    public async Task<StackingPlanDto> GetAsync(Guid projectId)
    {
        var project = await _projects.GetAll().AsNoTracking().FirstOrDefaultAsync(p => p.Id == projectId);
        // An unknown project id throws before any apartment is queried.
        if (project is null) throw new AppException("ProjectNotFound");

        // The query selects only the columns the plan needs. Client is null for an unowned flat,
        // so ClientNaming runs only for flats that have a client.
        var units = await _apartments.GetAll().AsNoTracking()
            .Where(a => a.Floor.Bloc.ProjectId == projectId)
            .Select(a => new
            {
                a.Id, Bloc = a.Floor.Bloc.Name, Floor = a.Floor.Name, a.Name, a.Status, a.Size,
                Client = a.Client == null
                    ? null
                    : new { a.Client.PartyType, a.Client.LegalName, a.Client.FirstName, a.Client.LastName }
            })
            .ToListAsync();
        // A missing bloc or floor name becomes "—" and a missing flat name becomes empty. An empty
        // client name marks an unowned flat, and BuildDocumentAsync relies on that.
        var list = units
            .Select(a => new StackingPlan.Unit(a.Id, a.Bloc ?? "—", a.Floor ?? "—", a.Name ?? string.Empty,
                a.Status, a.Client is null ? string.Empty
                    : ClientNaming.DisplayName(a.Client.PartyType, a.Client.LegalName, a.Client.FirstName, a.Client.LastName),
                a.Size))
            .ToList();
        return StackingPlan.Build(projectId, project.Name ?? string.Empty, list);
    }

    public async Task OpenPrintAsync(Guid projectId)
    {
        var plan = await GetAsync(projectId);
        var document = await BuildDocumentAsync(plan);
        // The HTML is stored as UTF-8 bytes with an .html extension. The archive call is awaited,
        // so if it throws, the document is never opened.
        await _files.ArchiveGeneratedAsync(FileKeyFor(projectId), CytaVex.Enums.Module.Projects, projectId,
            "StackingPlan", "Plan de l'immeuble " + document.FileName,
            System.Text.Encoding.UTF8.GetBytes(document.Html), ".html");
        await _output.OpenAsync(document);
    }

    public async Task<DocumentResult> BuildDocumentAsync(StackingPlanDto plan)
    {
        // A cell with a blank client name shows the flat's size with at most one decimal, so a
        // size of 80 gives "80 m²". EditedOn is today's date, not the time the plan was queried.
        var model = new BuildingPlan
        {
            ProjectName = plan.ProjectName,
            EditedOn = FrenchTypography.ShortDate(DateTime.Today),
            Total = plan.Total,
            Available = plan.Available,
            Booked = plan.Booked,
            Sold = plan.Sold,
            Blocs = plan.Blocs
                .Select(b => new PlanBloc(b.Name, b.Available, b.Booked, b.Sold)).ToList(),
            Rows = plan.Rows.Select(row => new PlanRow(row.Floor,
                row.Cells.Select(cell => new PlanCell(cell.Units.Select(unit => new PlanUnit(unit.Name,
                    string.IsNullOrWhiteSpace(unit.ClientName)
                        ? unit.Size.ToString("0.#", FrenchTypography.French) + " m²"
                        : unit.ClientName,
                    ApartmentFicheDocumentService.StatusKey(unit.Status))).ToList()))
                    .ToList())).ToList(),
        };
        // Renders the "building-plan" template in French, with the project name appended to the
        // "plan-immeuble-" file name.
        return await _renderer.RenderAsync("building-plan", model, CytaVex.Enums.Language.Fr,
            "plan-immeuble-" + plan.ProjectName);
    }
}
