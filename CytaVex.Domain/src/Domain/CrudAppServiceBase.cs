namespace CytaVex.Domain;

/// <summary>
/// CRUD service whose one DTO serves for reading, creating and updating.
/// </summary>
public abstract class CrudAppServiceBase<TEntity, TEntityDto, TKey>
    : CytaVex.CrudAppServiceBase<TEntity, TEntityDto, TKey, TEntityDto, TEntityDto>
    where TEntity : class
{
    protected CrudAppServiceBase(IRepository<TEntity, TKey> repository, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
    }
}
