/*
 * Lists, reads, saves and deletes generic project rows through the repository. GetAllAsync,
 * GetAsync and SaveAsync all finish in WithClientNamesAsync, which maps entities to DTOs and
 * fetches the linked client names in a single query. SaveAsync first validates the name and the
 * date order, then loads or creates the row and calls ConcurrencyArming before copying fields. It
 * then inserts or updates the row and commits through the unit of work. DeleteAsync looks the row
 * up first, so an unknown id raises GenericProjectNotFound instead of deleting nothing.
 */
using CytaVex.Clients;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.GenericProjects;

public class GenericProjectAppService(
    IRepository<GenericProject, Guid> projects,
    IRepository<Client, Guid> clients,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany) : AppServiceBase(currentUser, currentCompany), IGenericProjectAppService
{
    /// <summary>Gets the scoped generic projects list, closed ones excluded by default.</summary>
    public async Task<List<GenericProjectDto>> GetAllAsync(bool includeClosed = false, string? search = null)
    {
        var query = projects.GetAll().AsNoTracking();

        // Unless includeClosed is set, only Pending and InProgress rows pass, and every other
        // status is dropped.
        if (!includeClosed)
            query = query.Where(project => project.Status == GenericProjectStatus.Pending ||
                                           project.Status == GenericProjectStatus.InProgress);

        if (!string.IsNullOrWhiteSpace(search))
        {
            // Both sides are lowercased, so the match ignores case: a search of " Roof " becomes
            // "roof" and matches "New Roof Works".
            var text = search.Trim().ToLower();
            query = query.Where(project => project.Name.ToLower().Contains(text));
        }

        // Rows are ordered by the Status enum value, with the newest first inside each status.
        var rows = await query
            .OrderBy(project => project.Status)
            .ThenByDescending(project => project.CreationTime)
            .ToListAsync();
        return await WithClientNamesAsync(rows);
    }

    /// <summary>Gets one generic project by id.</summary>
    public async Task<GenericProjectDto?> GetAsync(Guid id)
    {
        var project = await projects.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(row => row.Id == id);
        // The single entity is wrapped in a one-item list so it goes through the same mapping, and
        // index 0 exists because the mapping returns one DTO per input.
        return project is null ? null : (await WithClientNamesAsync([project]))[0];
    }

    /// <summary>Creates a generic project, or updates the same enterprise-scoped row when an id is supplied.</summary>
    public async Task<GenericProjectDto> SaveAsync(SaveGenericProjectDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Name))
            throw new AppException("GenericProjectNameRequired");

        // The check runs only when both dates are present, and it compares calendar dates, so an
        // end date on the same day as the start passes.
        if (input.StartDate is { } start && input.EndDate is { } end && end.Date < start.Date)
            throw new AppException("GenericProjectEndBeforeStart");

        // An empty id means create, so the new row gets a fresh id and the current company id; any
        // other id must match an existing row or the method throws.
        var project = input.Id == Guid.Empty
            ? new GenericProject { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId }
            : await projects.GetAll().FirstOrDefaultAsync(row => row.Id == input.Id)
              ?? throw new AppException("GenericProjectNotFound");

        // This runs before any field is overwritten, and it receives null instead of the entity
        // when a row is being created.
        ConcurrencyArming.ArmFor(projects, input.Id == Guid.Empty ? null : project, input);
        project.Name = input.Name.Trim();
        // Blank optional text is stored as null rather than as an empty or whitespace string.
        project.Address = string.IsNullOrWhiteSpace(input.Address) ? null : input.Address.Trim();
        project.Description = string.IsNullOrWhiteSpace(input.Description) ? null : input.Description.Trim();
        project.ClientId = input.ClientId;
        project.Status = input.Status;
        project.StartDate = input.StartDate;
        project.EndDate = input.EndDate;

        if (input.Id == Guid.Empty)
            await projects.InsertAsync(project);
        else
            await projects.UpdateAsync(project);

        // Neither the insert nor the update is persisted until this commit.
        await unitOfWork.SaveChangesAsync();
        return (await WithClientNamesAsync([project]))[0];
    }

    /// <inheritdoc />
    public async Task DeleteAsync(Guid id)
    {
        var project = await projects.GetAll().FirstOrDefaultAsync(row => row.Id == id)
            ?? throw new AppException("GenericProjectNotFound");
        await projects.DeleteAsync(project);
        await unitOfWork.SaveChangesAsync();
    }

    /// <summary>Builds DTOs with the linked client names loaded once for the whole list.</summary>
    private async Task<List<GenericProjectDto>> WithClientNamesAsync(IReadOnlyList<GenericProject> projects)
    {
        // Duplicate client ids are collapsed, and when no project has a client the database lookup
        // is skipped entirely.
        var clientIds = projects.Where(project => project.ClientId.HasValue)
            .Select(project => project.ClientId!.Value).Distinct().ToList();

        Dictionary<Guid, string> names = clientIds.Count == 0
            ? new()
            : await clients.GetAll().AsNoTracking()
                .Where(client => clientIds.Contains(client.Id))
                .ToDictionaryAsync(client => client.Id, client => (client.FirstName + " " + client.LastName).Trim());

        return projects.Select(project => new GenericProjectDto
            {
                Id = project.Id,
                RowVersion = project.RowVersion,
                Name = project.Name,
                Address = project.Address,
                Description = project.Description,
                ClientId = project.ClientId,
                ClientName = project.ClientId is { } clientId ? names.GetValueOrDefault(clientId) : null,
                Status = project.Status,
                StartDate = project.StartDate,
                EndDate = project.EndDate,
                IsOpen = project.IsOpen
            })
            .ToList();
    }
}
