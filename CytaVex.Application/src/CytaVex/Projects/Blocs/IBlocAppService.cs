/*
 * Bloc records: CRUD by id plus lookup and removal by project id. GetBlocsByProjectIdAsync returns
 * Bloc entities rather than DTOs, and RemoveRange is synchronous.
 */
using CytaVex.Domain;
using CytaVex.Projects.Blocs.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Projects.Blocs;

public interface IBlocAppService
{
    Task<GetBlocDto> GetAsync(Guid id);
    Task<PagedResultDto<GetBlocDto>> GetAllAsync(PagedInputDto input);
    Task<GetBlocDto> CreateAsync(CreateBlocDto input);
    Task UpdateAsync(EditBlocDto input);
    Task DeleteAsync(Guid id);
    Task<List<Bloc>> GetBlocsByProjectIdAsync(Guid projectId);
    Task<bool> RemovedBlocByProjectId(Guid projectId);
    void RemoveRange(List<EditBlocDto> blocs);
}
