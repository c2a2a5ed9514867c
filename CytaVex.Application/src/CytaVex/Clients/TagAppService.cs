/*
 * Manages the signed-in company's tags on a generic CRUD base and rejects duplicate names,
 * ignoring case, on create and rename. Catalog reads go through a per-company cache entry. Create,
 * update and delete each invalidate that entry after their change.
 */
using CytaVex.Caching;
using CytaVex.Exceptions;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Clients;

public class TagAppService : CrudAppServiceBase<Tag, TagDto, Guid>, ITagAppService
{
    private readonly IReferenceCache _cache;

    public TagAppService(
        IRepository<Tag, Guid> repository,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany,
        IReferenceCache cache)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _cache = cache;
    }

    // Shared cache entry for the signed-in company's tag catalog, one entry per company.
    // Invalidated on the three mutating paths below.
    private string CacheKey => "tags:" + CurrentCompany.CompanyId;

    public async Task<List<TagDto>> GetAllTagDto()
    {
        // The loader reads every tag untracked and maps the rows to DTOs.
        return await _cache.GetOrLoadAsync(CacheKey, async () =>
        {
            var tags = await Repository.GetAll().AsNoTracking().ToListAsync();

            return ObjectMapper.Map<List<TagDto>>(tags);
        });
    }

    public async Task<TagDto> CreateAsync(string name, string color)
    {
        var tags = await Repository.GetAll().AsNoTracking().Select(t => t.Name).ToListAsync();
        // Names are compared in memory, ignoring case, so creating "vip" when "VIP" exists throws
        // AlreadyExistsException.
        if (tags.Any(a => a.Equals(name, StringComparison.OrdinalIgnoreCase)))
        {
            throw new AlreadyExistsException();
        }

        var entity = await Repository.InsertAsync(new Tag { Id = Guid.NewGuid(), Name = name, Color = color });

        await CommitAsync();
        // Invalidating after the commit means a reload triggered by this removal reads the
        // committed tag.
        _cache.Invalidate(CacheKey);

        return ObjectMapper.Map<TagDto>(entity);
    }

    public async Task<TagDto> UpdateAsync(Guid id, string currentName, string newName, string newColor)
    {
        var tags = await Repository.GetAll().AsNoTracking().Select(t => t.Name).ToListAsync();
        // The caller supplies currentName, and it is compared to newName ordinally: keeping "Vip"
        // with a new color passes, but renaming "Vip" to "VIP" throws, since "Vip" matches
        // case-insensitively.
        if (tags.Any(tag => tag.Equals(newName, StringComparison.OrdinalIgnoreCase)) && currentName != newName)
        {
            throw new AlreadyExistsException();
        }

        // The stored tag is loaded and only its Name and Color are changed, so its other fields are
        // kept from the stored row.
        var tag = await Repository.GetAll().FirstAsync(t => t.Id == id);
        tag.Name = newName;
        tag.Color = newColor;
        var updatedTag = await Repository.UpdateAsync(tag);

        await CommitAsync();
        _cache.Invalidate(CacheKey);

        return ObjectMapper.Map<TagDto>(updatedTag);
    }

    public override async Task DeleteAsync(Guid id)
    {
        await base.DeleteAsync(id);

        // Runs after the base delete, so the next catalog load no longer lists the removed tag.
        _cache.Invalidate(CacheKey);
    }
}
