/*
 * Bloc service contract: CRUD with dedicated DTOs, plus a project-scoped read returning Bloc
 * entities, an async removal by project, and a synchronous bulk removal.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Blocs.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Projects.Blocs
{
    public interface IBlocAppService :
    IAsyncCrudAppService<GetBlocDto,
        Guid, PagedBlocResultRequestDto, CreateBlocDto, EditBlocDto>
    {
        Task<List<Bloc>> GetBlocsByProjectIdAsync(Guid projectId);
        Task<bool> RemovedBlocByProjectId(Guid projectId);
        void RemoveRange(List<EditBlocDto> blocs);
    }
}
