/*
 * Defines the project statistics contract: ABP's async CRUD over ProjectStatsDto keyed by Guid,
 * plus an update whose project id may be null.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Dtos;
using System;
using System.Threading.Tasks;

namespace cytaVex.Projects.Statistics
{
    public interface IProjectStatisticsAppService : IAsyncCrudAppService<ProjectStatsDto, Guid, PagedProjectResultRequestDto>
    {
        Task UpdateProjectStatisticsAsync(Guid? projectId);
    }
}
