using CytaVex.Lists;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CytaVex.Domain;

public interface IRepository<TEntity, TKey>
    where TEntity : class
{
    IQueryable<TEntity> GetAll();
    /// <summary>
    /// Pass the token the client last saw, so a save against a changed row raises a concurrency
    /// conflict.
    /// </summary>
    void SetOriginalRowVersion(TEntity entity, byte[] rowVersion);
    IQueryable<TEntity> GetAllIncluding(
       params Expression<Func<TEntity, object>>[] propertySelectors);
    Task<List<TEntity>> GetAllListAsync();
    /// <summary>
    /// The entities matching the predicate, as one list.
    /// </summary>
    Task<List<TEntity>> GetAllListAsync(Expression<Func<TEntity, bool>> predicate) =>
        GetAll().Where(predicate).ToListAsync();
    /// <summary>
    /// For a lookup that may find nothing, use FirstOrDefaultAsync.
    /// </summary>
    Task<TEntity> GetAsync(TKey id);
    Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);
    Task<TEntity> InsertAsync(TEntity entity);

    /// <summary>
    /// Inserts and returns without awaiting a database round trip.
    /// EF Core does not touch the database when adding an entity, only when saving
    /// changes (or reading a key the database generates).
    /// </summary>
    TEntity Insert(TEntity entity);

    Task<TEntity> UpdateAsync(TEntity entity);
    Task DeleteAsync(TEntity entity);
    Task DeleteAsync(TKey id);
    /// <summary>
    /// Removes every entity matching the predicate; an overly broad one removes more than intended.
    /// </summary>
    Task DeleteAsync(Expression<Func<TEntity, bool>> predicate);

    /// <summary>
    /// Supprime définitivement une entité du stockage, sans passer par le flag
    /// <c>IsDeleted</c>.
    /// </summary>
    Task HardDeleteAsync(TEntity entity);
    void RemoveRange(IEnumerable<TEntity> entities);
    /// <summary>
    /// Whether to insert or update is left to the implementation, decided from the entity itself.
    /// </summary>
    Task InsertOrUpdateAsync(TEntity entity);
    /// <summary>
    /// Compte les entités du dépôt correspondant au prédicat.
    /// </summary>
    Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate = null);
}

/// <summary>
/// Repository of an entity whose key is an int (or that has a composite key, such as UserRole).
/// </summary>
public interface IRepository<TEntity> : IRepository<TEntity, int>
    where TEntity : class
{
}
