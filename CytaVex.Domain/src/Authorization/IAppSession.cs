using CytaVex.Authorization.Users;

namespace CytaVex.Authorization;

/// <summary>
/// App-session state for the current request.
/// </summary>
public interface IAppSession
{
    /// <summary>
    /// Null until the request has an authenticated user; Clear() resets it.
    /// </summary>
    long? UserId { get; set; }
    int? TenantId { get; set; }
    /// <summary>
    /// Read UserId alongside this one, since both are settable.
    /// </summary>
    User? CurrentUser { get; set; }
    // Active company context.
    Guid? CompanyId { get; set; }
    // Resets the session state.
    void Clear();
}
