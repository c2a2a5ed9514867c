/*
 * Defines the supplier service contract on top of ABP's async CRUD keyed by Guid, where the create
 * input is the Supplier entity itself. It adds supplier lookups by project, id, search text and as
 * select items, and category operations that work directly on Category entities.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Clients.Dtos;
using cytaVex.Suppliers.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Suppliers
{
    public interface ISupplierAppService : IAsyncCrudAppService<GetSupplierDto, Guid, PagedSupplierResultRequestDto, Supplier, EditSupplierDto>
    {
        Task<List<GetSupplierDto>> GetProjectSuppliersAsync(Guid projectId);

        Task<List<GetSupplierDto>> GetSuppliersAsync();

        /// <summary>
        /// Takes a nullable id and returns the entity, whereas GetSupplierByIdAsync requires an id
        /// and returns a DTO.
        /// </summary>
        Task<Supplier> GetByIdAsync(Guid? id);

        Task<GetSupplierDto> GetSupplierByIdAsync(Guid id);
        Task<List<SelectItemDto>> GetShortSuppliersListAsync();


        #region Category
        Task<Category> AddCategoryAsync(Category category);

        Task<List<Category>> GetAllCategoriesAsync();

        Task DeleteCategoryAsync(Category category);

        Task<Category> GetCategoryByIdAsync(Guid id);

        Task<Category> UpdateCategoryAsync(Category category);
        Task<PagedResultDto<GetSupplierDto>> GetAllAsync(PagedSupplierResultRequestDto input);
        /// <summary>
        /// maxCount defaults to 10 when a caller omits it.
        /// </summary>
        Task<List<GetSupplierDto>> GetSuppliersBySearchAsync(string searchText, int maxCount = 10);
        #endregion
    }
}
