using System.Linq;
using System.Security.Claims;
using CytaVex.Authorization.Users;
using CytaVex.Domain;

namespace CytaVex.Authorization;

/// <summary>Resolves the current <see cref="ICurrentUser"/> from the ambient session state.</summary>
public class SessionCurrentUser : ICurrentUser
{
    /// <summary>
    /// Nothing is copied at construction; each property reads the session on access and follows
    /// later changes to it.
    /// </summary>
    private readonly IAppSession _session;

    /// <summary>Gets whether a user is authenticated.</summary>
    public bool IsAuthenticated => _session.UserId != null;

    /// <summary>Gets the user number.</summary>
    public long? UserId => _session.UserId;

    /// <summary>Gets the tenant number.</summary>
    public int? TenantId => _session.TenantId;

    /// <summary>Gets the user name.</summary>
    public string? UserName => _session.CurrentUser?.UserName;

    public SessionCurrentUser(IAppSession session)
    {
        _session = session;
    }
}
