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
