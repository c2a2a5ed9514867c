using CytaVex.Authorization;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Projects.Dtos;
using CytaVex.Repositories.Projects.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Projects;

/// <summary>
/// Project application service; create, update and delete are gated by the permissions named on
/// each method.
/// </summary>
public interface IProjectAppService
{
    Task<GetProjectDto> GetAsync(Guid id);
    [RequiresPermission("Permissions.Projects.Projects.Create")]
    Task<GetProjectDto> CreateAsync(CreateProjectDto input);
    [RequiresPermission("Permissions.Projects.Projects.Update")]
    Task UpdateAsync(EditProjectDto input);
    [RequiresPermission("Permissions.Projects.Projects.Delete")]
    Task DeleteAsync(Guid id);
    Task<PagedResultDto<GetAllProjectsDto>> GetAllProjectsAsync(GetAllProjectsInputDto input);
    Task<List<GetProjectDto>> GetAllProjectsWithNoIncludeAsync();

    /// <summary>
    /// Returns the projects still in draft as a paged result.
    /// </summary>
    Task<PagedResultDto<GetAllProjectsDto>> GetAllDraftedProjects();
    Task<List<SelectItemDto>> GetShortProjectListAsync();
    Task<List<GetAllProjectsDto>> GetSupplierProjectsAsync(Guid supplierId);
    Task<decimal> GetTotalCostOfProjectByIdAsync(Guid projectId);
    /// <summary>
    /// Returns whether the removal of the client's settings succeeded.
    /// </summary>
    Task<bool> RemovedClientAllSettingsAsync(Guid clientId);
    Task<ProjectStatsDto> CreateProjectStatsAsync(ProjectStatsDto dto);
    Task<ProjectStatsDto> UpdateProjectStatsAsync(Guid id, ProjectStatsDto dto);
    Task<ProjectStatsDto> GetProjectStatsAsync(Guid id);
    /// <summary>
    /// Counts come back as double, as the signature states.
    /// </summary>
    Task<double> GetProjectsCount();
    /// <summary>
    /// Only counts projects created before the given date.
    /// </summary>
    Task<double> GetProjectsCount(DateTime createdBefore);
    Task<double> GetActiveDealsCount();
    /// <summary>
    /// Overload that counts only the deals with the given status.
    /// </summary>
    Task<double> GetActiveDealsCount(Status status);

    /// <summary>Stock lots du NÉGOCE d'un bien (disponible/réservé/vendu sur Appartment, Premise et
    /// Parking, HORS LeaseProject) + avancement PROGRAMME.</summary>
    Task<ProjectStockDto> GetStockAsync(Guid projectId);

    /// <summary>Répartition GLOBALE des appartements par <see cref="Status"/> (pas par projet —
    /// c'est un compteur technique de la table). Le libellé reste côté UI.</summary>
    Task<Dictionary<Status, int>> GetApartmentStatusCountsAsync();

    Task<GetProjectDto> GetProjectById(Guid id);
    Task<List<GetProjectDto>> GetAllProjectsDto();
    Task<List<GetProjectDto>> GetAllProjectsWithFilters(AdvancedProjectSearchFilter filter);

    /// <summary>
    /// Recherche rapide de projets par mot-clé — nom, métreur, prospecteur, adresse.
    /// Filtrage côté serveur (avant toute pagination, entité et DTO confondus —
    /// filtrer côté client une liste tronquée faisait disparaître les mots-clés appérieurs).
    /// </summary>
    Task<List<GetProjectDto>> SearchProjectsAsync(string keyword, int maxResultCount = 10);

    /// <summary>
    /// Call this before DeleteAsync; when deletion is refused, the message gives the reason.
    /// </summary>
    Task<(bool ok, string message)> CheckIfProjectCanBeDeleted(Guid id);
    Task<GetProjectDto> GetProjectByIdWithBasicProperties(Guid projectId);
    /// <summary>
    /// Distinct bloc names across projects, used for name-based filters such as the tariff's bloc
    /// parameter.
    /// </summary>
    Task<List<string>> GetAllBlocsDistinctByName();
    /// <summary>
    /// Distinct floor names across projects, used for name-based filters such as the tariff's floor
    /// parameter.
    /// </summary>
    Task<List<string>> GetAllFloorsDistinctByName();
}
