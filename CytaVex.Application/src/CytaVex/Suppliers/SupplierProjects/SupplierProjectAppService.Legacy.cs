/*
 * Serves create, read, update, delete and list for supplier-project links through
 * AsyncCrudAppService, using the DTOs above. It also adds removal of links by project, by
 * supplier, or by one project and supplier pair. Each added method first loads the matching rows
 * and then deletes them one at a time.
 */
using Abp.Application.Services;
using Abp.Domain.Entities.Auditing;
using Abp.Domain.Repositories;
using Abp.Organizations;
using cytaVex.Suppliers.SupplierProjects.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Suppliers.SupplierProjects
{
    public class SupplierProjectAppService : AsyncCrudAppService<SupplierProject, GetSupplierProjectDto, Guid, PagedSupplierProjectResultRequestDto, CreateSupplierProjectDto, EditSupplierProjectDto>, ISupplierProjectAppService
    {
        public SupplierProjectAppService(
           IRepository<SupplierProject,
           Guid> repository

       ) : base(repository)
        {

        }
        /// <summary>
        /// Looks up the link for this project and supplier pair; if several rows match, only the
        /// first one returned is deleted.
        /// </summary>
        public async Task<bool> DeleteSupplierProject(Guid projectId, Guid supplierId)
        {
            var supplierProject = await Repository.GetAll().Where(supProj => supProj.ProjectId == projectId && supProj.SupplierId == supplierId).FirstOrDefaultAsync();
            if(supplierProject != null)
            {
                await Repository.DeleteAsync(supplierProject);
            }
            // Returns true whether or not a link existed, so a missing pair is not treated as an
            // error.
            return true;
        }

        public async Task<bool> RemovedSupplierProjectByProjectId(Guid projectId)
        {
            var list = await Repository.GetAll().Where(s => s.ProjectId == projectId).ToListAsync();
            foreach (var item in list)
            {
                // HardDeleteAsync removes each row permanently, unlike the DeleteAsync used for a
                // single pair; an empty list deletes nothing and still returns true.
                await Repository.HardDeleteAsync(item);
            }
            return true;
        }

        public async Task<bool> RemovedSupplierProjectsBySupplierIdAsync(Guid supplierId)
        {
            var list = await Repository.GetAll().Where(s => s.SupplierId == supplierId).ToListAsync();
            foreach (var item in list)
            {
                await Repository.HardDeleteAsync(item);
            }
            return true;
        }
    }
}
