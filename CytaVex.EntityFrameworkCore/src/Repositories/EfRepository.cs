/*
 * Wraps the DbSet of one entity type on the shared PlatformDbContext. Queries start from Table,
 * GetAllIncluding chains one Include per selector, and GetAsync throws AppException where
 * FindAsync finds nothing. EfRepository<TEntity> only fixes the key type to int.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;

namespace CytaVex.EntityFrameworkCore.Repositories;

/// <summary>
/// Repository for entities keyed by int.
/// </summary>
public class EfRepository<TEntity> : EfRepository<TEntity, int>,
    IRepository<TEntity>
    where TEntity : class
{
    public EfRepository(PlatformDbContext context)
        : base(context)
    {
    }
}

/// <summary>
/// Repository over the shared PlatformDbContext. Writes are staged on the context and saved by
/// the unit of work, except HardDeleteAsync, which removes the row at once.
/// </summary>
public class EfRepository<TEntity, TPrimaryKey> : IRepository<TEntity, TPrimaryKey>
    where TEntity : class
{
    protected PlatformDbContext Context { get; }

    /// <summary>
    /// Resolved from Context on each access, so every method shares the context's change tracker.
    /// </summary>
    protected DbSet<TEntity> Table => Context.Set<TEntity>();

    public EfRepository(PlatformDbContext context)
    {
        Context = context;
    }

    public virtual IQueryable<TEntity> GetAll() => Table;

    /// <summary>
    /// When RowVersion is a concurrency token, EF checks its original value on save, so this lets a
    /// token supplied by the caller take part in the conflict check.
    /// </summary>
    public virtual void SetOriginalRowVersion(TEntity entity, byte[] rowVersion)
        => Context.Entry(entity).Property(nameof(IHasConcurrencyToken.RowVersion)).OriginalValue = rowVersion;

    public virtual IQueryable<TEntity> GetAllIncluding(params System.Linq.Expressions.Expression<Func<TEntity, object>>[] propertySelectors)
    {
        IQueryable<TEntity> query = Table;
        // A null selector array counts as empty and returns the plain table query.
        foreach (var selector in propertySelectors ?? [])
            query = query.Include(selector);
        return query;
    }

    public virtual Task<List<TEntity>> GetAllListAsync() => Table.ToListAsync();

    public virtual async Task<TEntity> GetAsync(TPrimaryKey id)
        => await Table.FindAsync(id)
           ?? throw new AppException($"{typeof(TEntity).Name} {id} not found.");

    public virtual Task<TEntity> FirstOrDefaultAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate)
        => Table.FirstOrDefaultAsync(predicate);

    /// <summary>
    /// Runs synchronously, so the returned task is already completed.
    /// </summary>
    public virtual Task<TEntity> InsertAsync(TEntity entity) => Task.FromResult(Insert(entity));

    public virtual TEntity Insert(TEntity entity)
    {
        Table.Add(entity);
        return entity;
    }

    public virtual Task<TEntity> UpdateAsync(TEntity entity)
    {
        // A tracked entity is left alone so that only its changed properties are saved, whereas
        // Update marks every property of a detached entity as modified.
        if (Context.Entry(entity).State == EntityState.Detached)
            Table.Update(entity);
        return Task.FromResult(entity);
    }

    public virtual Task DeleteAsync(TEntity entity)
    {
        Table.Remove(entity);
        return Task.CompletedTask;
    }

    public virtual async Task DeleteAsync(TPrimaryKey id)
    {
        // Unlike GetAsync, an unknown id is ignored and does not throw.
        var entity = await Table.FindAsync(id);
        if (entity != null)
            Table.Remove(entity);
    }

    /// <summary>
    /// Loads every matching row into memory before marking it deleted.
    /// </summary>
    public virtual async Task DeleteAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate)
        => Table.RemoveRange(await Table.Where(predicate).ToListAsync());

    public virtual async Task HardDeleteAsync(TEntity entity)
    {
        Context.HardDeleteEntities.Add(entity);
        Table.Remove(entity);
        // Commits every pending change on the shared context, not only this removal.
        await Context.SaveChangesAsync();
    }

    public virtual void RemoveRange(IEnumerable<TEntity> entities) => Table.RemoveRange(entities);

    public virtual Task InsertOrUpdateAsync(TEntity entity)
    {
        // A key left at its default means a new row; any other key updates the stored one.
        if (Context.Entry(entity).IsKeySet)
            Table.Update(entity);
        else
            Table.Add(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A null predicate counts every row.
    /// </summary>
    public virtual Task<int> CountAsync(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate = null)
        => predicate == null ? Table.CountAsync() : Table.CountAsync(predicate);
}
