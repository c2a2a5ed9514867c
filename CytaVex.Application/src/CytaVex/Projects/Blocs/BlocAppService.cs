/*
 * Bloc CRUD service on the generic base, using the Repository and ObjectMapper that base supplies.
 * It adds three operations: an untracked read of a project's blocs with their nested floors and
 * apartments, a hard delete of every bloc in a project, and a bulk remove that maps edit DTOs back
 * to Bloc objects.
 */
using CytaVex.Projects.Blocs.Dtos;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects.Blocs;

public class BlocAppService : CrudAppServiceBase<Bloc, GetBlocDto, Guid, CreateBlocDto, EditBlocDto>,
    IBlocAppService
{
    public BlocAppService(IRepository<Bloc, Guid> repository, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser, currentCompany)
    {
    }

    /// <summary>
    /// Returns entities, not GetBlocDto. Each Include(x =&gt; x.Floors) restarts at the bloc, so
    /// the three ThenInclude chains load apartment modes with their Mode, client and apartment type
    /// on the same apartments. Because of AsNoTracking, later edits to the graph are not tracked.
    /// No match gives an empty list.
    /// </summary>
    public async Task<List<Bloc>> GetBlocsByProjectIdAsync(Guid projectId)
    {
        return await Repository.GetAll()
            .Include(x => x.Floors)
            .ThenInclude(x => x.Apartments)
            .ThenInclude(x => x.ApartmentModes)
            .ThenInclude(x => x.Mode)
            .Include(x => x.Floors)
            .ThenInclude(x => x.Apartments)
            .ThenInclude(x => x.Client)
            .Include(x => x.Floors)
            .ThenInclude(x => x.Apartments)
            .ThenInclude(x => x.ApartmentType)
            .Where(s => s.ProjectId == projectId)
            .AsNoTracking()
            .ToListAsync();
    }

    /// <summary>
    /// Blocs are loaded with tracking and hard deleted one at a time. The result is true whether
    /// zero or many were found, and any exception from a delete propagates.
    /// </summary>
    public async Task<bool> RemovedBlocByProjectId(Guid projectId)
    {
        var blocs = await Repository.GetAll().Where(s => s.ProjectId == projectId).ToListAsync();

        foreach (var project in blocs)
        {
            await Repository.HardDeleteAsync(project);
        }

        return true;
    }

    /// <summary>
    /// Mapping follows BlocMapProfile, so Floors is not copied onto the Bloc objects handed to
    /// RemoveRange. Unlike FloorAppService.RemoveRange, there is no empty-list check.
    /// </summary>
    public void RemoveRange(List<EditBlocDto> blocs)
    {
        Repository.RemoveRange(ObjectMapper.Map<List<Bloc>>(blocs));
    }
}
