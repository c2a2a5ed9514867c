using CytaVex.Projects.Dtos;

namespace CytaVex.Projects.Statistics;

/// <summary>
///     Service for managing project statistics cache
/// </summary>
public interface IProjectStatisticsAppService
{
    /// <summary>
    ///     Updates the statistics cache for a specific project or all projects
    /// </summary>
    Task UpdateProjectStatisticsAsync(Guid? projectId);

    /// <summary>
    /// Plain CRUD on cached stats rows, next to the cache refresh above.
    /// </summary>
    Task<ProjectStatsDto> GetAsync(Guid id);

    Task<ProjectStatsDto> CreateAsync(ProjectStatsDto input);

    Task UpdateAsync(ProjectStatsDto input);

    Task DeleteAsync(Guid id);
}
