using CytaVex.Domain;

namespace CytaVex;

/// <summary>
/// Arms the optimistic concurrency check of an edit: the token the client last read becomes the
/// loaded row's original RowVersion, so the save fails when the row changed in between.
/// </summary>
public static class ConcurrencyArming
{
    /// <summary>
    /// Does nothing for a new row (null entity) or an input without a token.
    /// </summary>
    public static void ArmFor<TEntity, TKey>(IRepository<TEntity, TKey> repository, TEntity entity,
        IHasConcurrencyToken input)
        where TEntity : class
    {
        if (entity != null && input?.RowVersion != null)
        {
            repository.SetOriginalRowVersion(entity, input.RowVersion);
        }
    }
}
