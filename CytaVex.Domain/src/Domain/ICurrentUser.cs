/*
 * Read-only view of a user: id, tenant, name and an authentication flag.
 */
namespace CytaVex.Domain;

public interface ICurrentUser
{
    long? UserId { get; }
    int? TenantId { get; }
    string UserName { get; }
    bool IsAuthenticated { get; }
}
