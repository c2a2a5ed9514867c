using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.GenericProjects;

/// <summary>
/// The generic projects registry — investment properties that are not the developer's
/// own projects.
/// </summary>
public interface IGenericProjectAppService
{
    /// <summary>
    /// Closed projects are left out unless includeClosed is set; search is optional.
    /// </summary>
    Task<List<GenericProjectDto>> GetAllAsync(bool includeClosed = false, string? search = null);

    Task<GenericProjectDto> GetAsync(Guid id);

    /// <summary>
    /// One call both creates and updates a project.
    /// </summary>
    Task<GenericProjectDto> SaveAsync(SaveGenericProjectDto input);

    Task DeleteAsync(Guid id);
}
