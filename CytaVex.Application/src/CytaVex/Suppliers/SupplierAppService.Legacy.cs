/*
 * Manages suppliers through ABP's asynchronous CRUD base, adding queries for paging, search,
 * project filtering and a short select list, plus pass-through calls for supplier categories.
 * Supplier queries go through the inherited Repository, and category calls go to a separate
 * category repository. Supplier entities or their rows are mapped to GetSupplierDto by
 * ObjectMapper. The project query then fills each DTO's Payment from the cashier service after the
 * mapping step.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Repositories;
using Abp.Extensions;
using Abp.Linq.Extensions;
using cytaVex.Cashiers;
using cytaVex.Projects.Clients.Dtos;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Suppliers
{
    public class SupplierAppService : AsyncCrudAppService<Supplier, GetSupplierDto, Guid, PagedSupplierResultRequestDto, Supplier, EditSupplierDto>, ISupplierAppService
    {
        /// <summary>
        /// Used only to look up what each supplier was paid for a given project.
        /// </summary>
        private readonly ICashierAppService _cashierAppService;
        private readonly IRepository<Category, Guid> _categoryRepository;

        public SupplierAppService(
            IRepository<Supplier,
            Guid> repository,
            IRepository<Category, Guid> categoryRepository,
            ICashierAppService cashierAppService
        ) : base(repository)
        {
            _categoryRepository = categoryRepository;
            _cashierAppService = cashierAppService;

        }
        public override async Task<PagedResultDto<GetSupplierDto>> GetAllAsync(PagedSupplierResultRequestDto input)
        {

            // Country and Category are loaded in the same query so the mapped DTOs can carry them.
            var query = Repository.GetAll().Include(proj => proj.Country).Include(proj => proj.Category);

            // The total is counted before paging, over all suppliers, so PagedResultDto reports
            // the full size while only one page is returned.
            var count = query.Count();
            // Sorting must come before PageBy so that each page cuts a stable order.
            var supplier = ApplySorting(query, input).PageBy(input).ToList();
            var suppliersDto = ObjectMapper.Map<List<GetSupplierDto>>(supplier);

            return new PagedResultDto<GetSupplierDto>(count, suppliersDto);
        }
        public async Task<List<GetSupplierDto>> GetProjectSuppliersAsync(Guid projectId)
        {
            // A supplier is kept if any of its project links has this ProjectId; suppliers with no
            // links are left out.
            List<Supplier> supplierList = await Repository
                .GetAll()
                .Include(sup => sup.Projects)
                .Where(sp => sp.Projects.Any(proj => proj.ProjectId == projectId))
                .ToListAsync();

            List<GetSupplierDto> result = ObjectMapper.Map<List<GetSupplierDto>>(supplierList);
            foreach (var item in result)
            {
                // Payments are fetched one awaited call per supplier, in order, so three suppliers
                // make three cashier calls.
                item.Payment = await _cashierAppService.GetSupplierProjectPaymentAsync(item.Id, projectId);
            }
            return result;
        }
        public async Task<List<GetSupplierDto>> GetSuppliersAsync()
        {
            List<Supplier> supplierList = await Repository
                .GetAll()
                .ToListAsync();

            return ObjectMapper.Map<List<GetSupplierDto>>(supplierList);
        }

        public async Task<Supplier> GetByIdAsync(Guid? id)
        {
            // The id is nullable; a null id or an unknown id yields null rather than an exception.
            return await Repository.GetAll().Where(x => x.Id == id).FirstOrDefaultAsync();
        }
        public async Task<GetSupplierDto> GetSupplierByIdAsync(Guid id)
        {
            // Read without change tracking; a missing id returns null instead of throwing.
            var supplier = Repository.GetAll().AsNoTracking().FirstOrDefault(s => s.Id == id);
            if (supplier == null)
                return null;

            return ObjectMapper.Map<GetSupplierDto>(supplier);
        }
        public async Task<List<SelectItemDto>> GetShortSuppliersListAsync()
        {
            // Only Id and CompanyName are read from the database; the ordering by name then runs
            // in memory on the loaded list.
            return (await Repository.GetAll().AsNoTracking().Select(s => new SelectItemDto(){ Id = s.Id, Name = $"{s.CompanyName}" }).ToListAsync()).OrderBy(s => s.Name).ToList();
        }
        public async Task<Category> AddCategoryAsync(Category category)
        {
            // Category methods pass the entity straight to the category repository, with no checks
            // of their own.
            return await _categoryRepository.InsertAsync(category);
        }
        public async Task<List<Category>> GetAllCategoriesAsync()
        {
            return await _categoryRepository.GetAllListAsync();
        }

        public async Task DeleteCategoryAsync(Category category)
        {
            await _categoryRepository.DeleteAsync(category);
        }

        public async Task<Category> GetCategoryByIdAsync(Guid id)
        {
            return await _categoryRepository.GetAsync(id);
        }
        public async Task<Category> UpdateCategoryAsync(Category category)
        {
            return await _categoryRepository.UpdateAsync(category);
        }

        public async Task<List<GetSupplierDto>> GetSuppliersBySearchAsync(string searchText, int maxCount = 10)
        {
            // A blank search returns the first maxCount suppliers unfiltered, for example up to 10
            // by default.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                var allSuppliers = await Repository.GetAll()
                    .Take(maxCount)
                    .ToListAsync();
                return ObjectMapper.Map<List<GetSupplierDto>>(allSuppliers);
            }
            // Both the search text and CompanyName are lowered, so " Acme " becomes "acme" and
            // matches "ACME Ltd".
            searchText = searchText.Trim().ToLower();
            var list = await Repository.GetAll()
                .AsNoTracking()
                .Where(supplier => supplier.CompanyName.ToLower().Contains(searchText))
                .Take(maxCount)
                .ToListAsync();

            return ObjectMapper.Map<List<GetSupplierDto>>(list);
        }
    }
}
