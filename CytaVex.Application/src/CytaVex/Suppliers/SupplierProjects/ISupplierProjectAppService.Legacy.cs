/*
 * Defines the supplier–project link contract on top of ABP's async CRUD keyed by Guid. It adds
 * deletion of one link identified by both project and supplier ids, and bulk removal of all links
 * for a project or for a supplier.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Suppliers.SupplierProjects.Dtos;
using System;
using System.Threading.Tasks;

namespace cytaVex.Suppliers.SupplierProjects
{
    public interface ISupplierProjectAppService : IAsyncCrudAppService<GetSupplierProjectDto, Guid, PagedSupplierProjectResultRequestDto,
        CreateSupplierProjectDto, EditSupplierProjectDto>
    {
        Task<bool> DeleteSupplierProject(Guid projectId, Guid supplierId);
        Task<bool> RemovedSupplierProjectByProjectId(Guid projectId);
        Task<bool> RemovedSupplierProjectsBySupplierIdAsync(Guid supplierId);
    }
}
