/*
 * Manages cashier names on top of the generic CRUD base and keeps a per-company cached DTO list in
 * step with it. Reads go through the reference cache. Create, update and delete all write through
 * the repository and then invalidate the same cache key, so the next read reloads.
 */
using CytaVex.Cashiers.Dtos;
using CytaVex.Caching;
using CytaVex.Domain;
using CytaVex.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers;

public class CashierNameAppService(
    IRepository<CashierName, Guid> repository,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany,
    IReferenceCache cache)
    : CrudAppServiceBase<CashierName, CashierName, Guid>(repository, unitOfWork, currentUser, currentCompany), ICashierNameAppService
{
    private readonly IReferenceCache _cache = cache;
    /// <summary>
    /// The key includes the current company id, so each company's list is cached separately.
    /// </summary>
    private string CacheKey => $"caisses:{CurrentCompany.CompanyId}";

    public override async Task DeleteAsync(Guid id)
    {
        await base.DeleteAsync(id);
        // Invalidating after the base delete keeps the deleted row from lingering in the cached
        // list.
        _cache.Invalidate(CacheKey);
    }

    public async Task<List<CashierNameDto>> GetAllCashierNameDto()
    {
        // On a cache miss, the lambda loads every row untracked and maps it. The mapped list is
        // stored under the company key.
        return await _cache.GetOrLoadAsync(CacheKey, async () =>
        {
            var entities = await Repository.GetAll().AsNoTracking().ToListAsync();
            return ObjectMapper.Map<List<CashierNameDto>>(entities);
        });
    }

    public async Task<CashierNameDto> CreateAsync(string name)
    {
        //check if its taken
        var names = await Repository.GetAll().AsNoTracking().Select(p => p.Name).ToListAsync();
        // Duplicates are checked in memory, ignoring case, so "Main" blocks creating "MAIN".
        var taken = names.Any(tag => tag.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (taken) throw new AlreadyExistsException();
        
        var newCashierName = await Repository.InsertAsync(new CashierName()
        {
            Id = Guid.NewGuid(),
            Name = name
        });
        // The commit comes before invalidation, so a reload can see the new row.
        await CommitAsync();
        _cache.Invalidate(CacheKey);
        return ObjectMapper.Map<CashierNameDto>(newCashierName);
    }

    public async Task<CashierNameDto> UpdateAsync(Guid id, string currentName, string newName)
    {
        //check if its taken
        var names = await Repository.GetAll().AsNoTracking().Select(p => p.Name).ToListAsync();
        var taken = names.Any(tag => tag.Equals(newName, StringComparison.OrdinalIgnoreCase));
        // An unchanged name is allowed through. A case-only rename such as "Main" to "MAIN" still
        // matches an existing name and throws.
        if (taken && currentName != newName) throw new AlreadyExistsException();
        
        var cashierName = await Repository.FirstOrDefaultAsync(x => x.Id == id);
        cashierName.Name = newName;
        var updatedCashierName = await Repository.UpdateAsync(cashierName);
        await CommitAsync();
        _cache.Invalidate(CacheKey);
        return ObjectMapper.Map<CashierNameDto>(updatedCashierName);
    }

    public async Task<Guid?> GetDefaultCashierName()
    {
        // Returns the id of the first row flagged default, or null if none exists.
        return (await Repository.FirstOrDefaultAsync(x => x.IsDefault))?.Id;
    }

}
