/*
 * Project service contract: CRUD with dedicated DTOs, plus paged and short list reads,
 * supplier-scoped projects, project cost, per-client cleanup, project stats and count queries.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Clients.Dtos;
using cytaVex.Projects.Dtos;
using cytaVex.Repositories.Projects.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Projects
{
    public interface IProjectAppService :
    IAsyncCrudAppService<
        GetProjectDto,
        Guid,
        PagedProjectResultRequestDto,
        CreateProjectDto,
        EditProjectDto>
    {
        Task<PagedResultDto<GetAllProjectsDto>> GetAllProjectsAsync(GetAllProjectsInputDto input);
        Task<List<SelectItemDto>> GetShortProjectListAsync();
        Task<List<GetAllProjectsDto>> GetSupplierProjectsAsync(Guid supplierId);
        /// <summary>
        /// Cost comes back as decimal, while the count methods below return double.
        /// </summary>
        Task<decimal> GetTotalCostOfProjectByIdAsync(Guid projectId);
        Task<bool> RemovedClientAllSettingsAsync(Guid clientId);
        Task<ProjectStatsDto> CreateProjectStatsAsync(ProjectStatsDto dto);
        Task<ProjectStatsDto> UpdateProjectStatsAsync(Guid id, ProjectStatsDto dto);
        Task<ProjectStatsDto> GetProjectStatsAsync(Guid id);
        Task<double> GetProjectsCount();
        Task<double> GetActiveDealsCount();
        /// <summary>
        /// Overload of the parameterless count that narrows by a Status value.
        /// </summary>
        Task<double> GetActiveDealsCount(Status status);

    }
}
