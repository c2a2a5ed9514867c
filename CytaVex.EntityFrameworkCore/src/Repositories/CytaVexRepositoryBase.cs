using Microsoft.EntityFrameworkCore;
using CytaVex.Repositories;

namespace CytaVex.EntityFrameworkCore.Repositories;

/// <summary>
/// Shared base for the CytaVex repositories, generic over the key type.
/// </summary>
public abstract class CytaVexRepositoryBase<TEntity, TPrimaryKey> : EfRepository<TEntity, TPrimaryKey>
    where TEntity : class
{
    protected CytaVexRepositoryBase(PlatformDbContext context)
        : base(context)
    {
    }
}

/// <summary>
/// Variant of the base for entities with an int key.
/// </summary>
public abstract class CytaVexRepositoryBase<TEntity> : CytaVexRepositoryBase<TEntity, int>
    where TEntity : class
{
    protected CytaVexRepositoryBase(PlatformDbContext context) : base(context)
    {
    }
}
