/*
 * Declares the links between suppliers and projects: lookups by id, project or supplier, paging,
 * creation, update and several removal calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Suppliers.SupplierProjects.Dtos;

namespace CytaVex.Suppliers.SupplierProjects;

public interface ISupplierProjectAppService
{
    Task<GetSupplierProjectDto> GetAsync(Guid id);
    Task<PagedResultDto<GetSupplierProjectDto>> GetAllAsync(PagedInputDto input);
    Task<GetSupplierProjectDto> CreateAsync(CreateSupplierProjectDto input);
    Task UpdateAsync(EditSupplierProjectDto input);
    Task DeleteAsync(Guid id);
    /// <summary>
    /// Returns a bool, unlike DeleteAsync, which takes the same id and returns nothing.
    /// </summary>
    Task<bool> DeleteSupplierProject(Guid id);
    Task<bool> DetachSupplierFromProject(Guid projectId, Guid supplierId);
    /// <summary>
    /// Removal by project and removal by supplier both return a bool.
    /// </summary>
    Task<bool> RemovedSupplierProjectByProjectId(Guid projectId);
    Task<bool> RemovedSupplierProjectsBySupplierIdAsync(Guid supplierId);
    Task<List<GetSupplierProjectDto>> GetSupplierProjectByProjectId(Guid projectId);
    Task<List<GetSupplierProjectDto>> GetSupplierProjectsBySupplierId(Guid supplierId);
    Task<GetSupplierProjectDto> GetSupplierProjectById(Guid supplierProjectId);
}
