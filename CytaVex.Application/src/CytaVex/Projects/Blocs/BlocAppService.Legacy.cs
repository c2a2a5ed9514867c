/*
 * Serves building blocs through the ABP CRUD service and adds reads and deletes scoped to one
 * project. Blocs are read with their full floor and apartment tree, detached from change tracking.
 * They can also be hard-deleted one by one by project, or removed in bulk from edit DTOs mapped
 * back into entities.
 */
using Abp.Authorization;
using Abp.Application.Services;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using cytaVex.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Abp.EntityFrameworkCore.Repositories;
using cytaVex.Projects.Blocs.Dtos;
using System.Linq.Expressions;

namespace  cytaVex.Projects.Blocs;

public class BlocAppService : AsyncCrudAppService<Bloc, GetBlocDto, Guid, PagedBlocResultRequestDto, CreateBlocDto,EditBlocDto>, IBlocAppService
{

    public BlocAppService(IRepository<Bloc, Guid> repository) : base(repository)
    {
    }

    public async Task<List<Bloc>> GetBlocsByProjectIdAsync(Guid projectId)
    {

        // Each Include starts again from Floors because a ThenInclude chain follows one path only,
        // so three chains load apartment types, clients and modes. AsNoTracking means edits made
        // to the returned graph are not saved.
        return await Repository
            .GetAll()
            .Where(s => s.ProjectId == projectId)
            .Include(x => x.Floors!)
            .ThenInclude(e => e.Apartments!)
            .ThenInclude(r=>r.ApartmentType)
            .Include(x => x.Floors!)
            .ThenInclude(i => i.Apartments!)
            .ThenInclude(m => m.Client)
            .Include(x => x.Floors!)
            .ThenInclude(e => e.Apartments!)
            .ThenInclude(i => i.ApartmentModes!)
            .ThenInclude(m => m.Mode)
            .AsNoTracking()
            .ToListAsync();

    }
    public async Task<bool> RemovedBlocByProjectId(Guid projectId)
    {
        var result = await  Repository
            .GetAll()
            .Where(s => s.ProjectId == projectId).ToListAsync();
        foreach (var item in result)
        {
          // Each hard delete is awaited in turn, and with no matching blocs the loop does nothing.
          await  Repository.HardDeleteAsync(item);
        }

        // True comes back whatever number of blocs was removed, zero included.
        return true;

    }

    public void RemoveRange(List<EditBlocDto> blocs)
    {
        // The Bloc instances are built by the mapper from the DTOs, not loaded from the database.
        Repository.RemoveRange(ObjectMapper.Map<List<Bloc>>(blocs));
    }
}
