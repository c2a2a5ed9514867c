/*
 * Declares supplier management: reading and paging suppliers, creating, updating and deleting
 * them, managing categories, and replacing a supplier's category, bank account and client links.
 * Create, Update and Delete calls are marked with the matching supplier permission. Reads and the
 * delete check carry no attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Authorization;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Finance;
using CytaVex.Suppliers.Dtos;

namespace CytaVex.Suppliers;

public interface ISupplierAppService
{
    Task<GetSupplierDto> GetAsync(Guid id);
    Task<PagedResultDto<GetSupplierDto>> GetAllAsync(PagedSupplierResultRequestDto input);

    [RequiresPermission("Permissions.Suppliers.Suppliers.Create")]
    Task<GetSupplierDto> CreateAsync(Supplier input);

    [RequiresPermission("Permissions.Suppliers.Suppliers.Update")]
    Task UpdateAsync(EditSupplierDto input);

    [RequiresPermission("Permissions.Suppliers.Suppliers.Delete")]
    Task DeleteAsync(Guid id);
    Task<List<GetSupplierDto>> GetProjectSuppliersAsync(Guid projectId);
    Task<List<GetSupplierDto>> GetSuppliersAsync();
    /// <summary>
    /// Accepts a nullable id, unlike the other lookups, and returns the Supplier entity.
    /// </summary>
    Task<Supplier> GetByIdAsync(Guid? id);
    Task<GetSupplierDto> GetSupplierByIdAsync(Guid id);
    Task<List<SelectItemDto>> GetShortSuppliersListAsync();

    [RequiresPermission("Permissions.Suppliers.Suppliers.Create")]
    Task<Category> AddCategoryAsync(Category category);
    Task<List<Category>> GetAllCategoriesAsync();

    [RequiresPermission("Permissions.Suppliers.Suppliers.Delete")]
    Task DeleteCategoryAsync(Category category);
    Task<List<Category>> GetCategoriesBySupplierIdAsync(Guid supplierId);

    [RequiresPermission("Permissions.Suppliers.Suppliers.Update")]
    Task<Category> UpdateCategoryAsync(Category category);
    /// <summary>
    /// maxCount defaults to 10.
    /// </summary>
    Task<List<GetSupplierDto>> GetSuppliersBySearchAsync(string searchText, int maxCount = 10);

    [RequiresPermission("Permissions.Suppliers.Suppliers.Update")]
    Task UpdateSupplierCategoriesAsync(Guid supplierId, List<Guid> selectedCategoryIds);

    [RequiresPermission("Permissions.Suppliers.Suppliers.Update")]
    Task UpdateSupplierBankAccountsAsync(Guid supplierId, List<BankAccount> selectedBankAccounts);

    [RequiresPermission("Permissions.Suppliers.Suppliers.Update")]
    Task UpdateSupplierClientsAsync(Guid supplierId, List<Guid> selectedClientIds);
    /// <summary>
    /// Returns a named tuple: whether the supplier can be deleted, and a message to go with it.
    /// </summary>
    Task<(bool CanDelete, string Message)> CheckIfSupplierCanBeDeleted(Guid id);
}
