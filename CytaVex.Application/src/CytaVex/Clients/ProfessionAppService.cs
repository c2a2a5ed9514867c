/*
 * Manages the current company's professions and keeps a cached list of them in step with every
 * write. The full list is read through the reference cache under a company-scoped key and loaded
 * from the repository only on a miss. Create, update and delete write through the repository, then
 * invalidate that key so the next read reloads. Before create and update, the name is checked
 * case-insensitively against the names the repository returns.
 */
using CytaVex.Exceptions;
using CytaVex.Clients.Dtos;
using Microsoft.EntityFrameworkCore;
using CytaVex.Caching;
using CytaVex.Clients;
using CytaVex.Domain;

namespace CytaVex.Clients;

public class ProfessionAppService : CrudAppServiceBase<Profession, ProfessionDto, Guid>, IProfessionAppService
{
    private readonly IReferenceCache _cache;

    public ProfessionAppService(
        IRepository<Profession, Guid> repository,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany,
        IReferenceCache cache)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _cache = cache;
    }

    // ── INTERNAL ──────────────────────────────────────────

    private string CacheKey => $"professions:{CurrentCompany.CompanyId}";

    // ── BASE OVERRIDES ────────────────────────────────────

    public override async Task DeleteAsync(Guid id)
    {
        // Invalidation runs only after the base delete returns, so if the delete throws, the
        // cached list is kept.
        await base.DeleteAsync(id);

        // Invalidation — evite le cache périmé
        _cache.Invalidate(CacheKey);
    }

    // ── CUSTOM METHODS ────────────────────────────────────

    public async Task<List<ProfessionDto>> GetAllProfessionDto()
    => await _cache.GetOrLoadAsync(CacheKey, async () =>
    {
        // The entities are only mapped, so reading them untracked skips change tracking.
        var entities = await Repository.GetAll()
            .AsNoTracking()
            .ToListAsync();
        return ObjectMapper.Map<List<ProfessionDto>>(entities);
    });

    public async Task<ProfessionDto> CreateAsync(string name)
    {
        var existing = await Repository.GetAll()
            .AsNoTracking()
            .Select(p => p.Name)
            .ToListAsync();

        // The comparison ignores case, so "Nurse" is rejected when "nurse" is stored.
        if (existing.Any(tag => tag.Equals(name, StringComparison.OrdinalIgnoreCase)))
            throw new AlreadyExistsException();

        var profession = await Repository.InsertAsync(new Profession { Id = Guid.NewGuid(), Name = name });
        // The commit comes before the invalidation, so the reload triggered by invalidating sees
        // the new row.
        await CommitAsync();
        _cache.Invalidate(CacheKey);
        return ObjectMapper.Map<ProfessionDto>(profession);
    }

    public async Task<ProfessionDto> UpdateAsync(Guid id, string currentName, string newName)
    {
        var existing = await Repository.GetAll()
            .AsNoTracking()
            .Select(p => p.Name)
            .ToListAsync();

        // Renaming to the same exact name passes, because currentName equals newName even though
        // the name matches itself.
        if (existing.Any(tag => tag.Equals(newName, StringComparison.OrdinalIgnoreCase)) && currentName != newName)
            throw new AlreadyExistsException();

        // Loads the stored profession and changes only its name, so the other fields are kept.
        var profession = await Repository.GetAll().FirstAsync(p => p.Id == id);
        profession.Name = newName;
        var updatedProfession = await Repository.UpdateAsync(profession);
        await CommitAsync();
        _cache.Invalidate(CacheKey);
        return ObjectMapper.Map<ProfessionDto>(updatedProfession);
    }
}
