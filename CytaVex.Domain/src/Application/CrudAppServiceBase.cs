using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex;

/// <summary>
/// Create, read, update and delete of one entity through its repository, with distinct DTOs for
/// reading, creating and updating. Every write is saved at once (CommitAsync).
/// </summary>
public abstract class CrudAppServiceBase<TEntity, TEntityDto, TKey, TCreateInput, TUpdateInput> : AppServiceBase
    where TEntity : class
{
    protected IRepository<TEntity, TKey> Repository { get; }

    protected IUnitOfWork UnitOfWork { get; }

    protected CrudAppServiceBase(IRepository<TEntity, TKey> repository, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        Repository = repository;
        UnitOfWork = unitOfWork;
    }

    public virtual async Task<TEntityDto> GetAsync(TKey id)
    {
        return MapToEntityDto(await GetEntityByIdAsync(id));
    }

    public virtual async Task<PagedResultDto<TEntityDto>> GetAllAsync(PagedInputDto input)
    {
        var query = Repository.GetAll();
        var totalCount = await query.CountAsync();
        var entities = await query.Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync();
        return new PagedResultDto<TEntityDto>(totalCount, entities.Select(MapToEntityDto).ToList());
    }

    public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
    {
        var entity = MapToEntity(input);
        await Repository.InsertAsync(entity);
        await CommitAsync();
        return MapToEntityDto(entity);
    }

    /// <summary>
    /// Loads the row, copies the input onto it and saves; the input's RowVersion, when sent,
    /// makes a save against a row changed since then fail.
    /// </summary>
    public virtual async Task UpdateAsync(TUpdateInput input)
    {
        var entity = await GetEntityByIdAsync(IdOf(input));
        var rowVersion = (input as IHasConcurrencyToken)?.RowVersion;
        MapToEntity(input, entity);
        if (rowVersion != null)
        {
            Repository.SetOriginalRowVersion(entity, rowVersion);
        }
        await Repository.UpdateAsync(entity);
        await CommitAsync();
        // The caller keeps its input: it gets the saved row's token, so its next save of the same
        // input is not taken for a stale edit.
        if (input is IHasConcurrencyToken sent && entity is IHasConcurrencyToken saved)
        {
            sent.RowVersion = saved.RowVersion;
        }
    }

    public virtual async Task DeleteAsync(TKey id)
    {
        await Repository.DeleteAsync(id);
        await CommitAsync();
    }

    protected virtual Task<TEntity> GetEntityByIdAsync(TKey id) => Repository.GetAsync(id);

    protected virtual TEntityDto MapToEntityDto(TEntity entity) => ObjectMapper.Map<TEntityDto>(entity);

    protected virtual TEntity MapToEntity(TCreateInput createInput) => ObjectMapper.Map<TEntity>(createInput);

    protected virtual void MapToEntity(TUpdateInput updateInput, TEntity entity) => ObjectMapper.Map(updateInput, entity);

    protected Task<int> CommitAsync() => UnitOfWork.SaveChangesAsync();

    private static TKey IdOf(object input) => input is IEntityDto<TKey> dto
        ? dto.Id
        : (TKey)input.GetType().GetProperty("Id")!.GetValue(input);
}
