using CytaVex.Domain;
using Mapster;
using MapsterMapper;

namespace CytaVex;

/// <summary>
/// Base of the application services: the current user and company, and the object mapper.
/// </summary>
public abstract class AppServiceBase : IApplicationService
{
    protected ICurrentUser CurrentUser { get; }

    protected ICurrentCompany CurrentCompany { get; }

    /// <summary>
    /// Maps with the global Mapster configuration; the application module hands in the container's
    /// mapper when it builds the service.
    /// </summary>
    public IMapper ObjectMapper { get; set; } = new Mapper(TypeAdapterConfig.GlobalSettings);

    protected AppServiceBase(ICurrentUser currentUser, ICurrentCompany currentCompany)
    {
        CurrentUser = currentUser;
        CurrentCompany = currentCompany;
    }
}
