/*
 * One row per user-role membership, written and read by UserManager.
 */
namespace CytaVex.Authorization.Users;

/// <summary>
/// Join entity mapping Users to Roles.
/// </summary>
public class UserRole
{
    public long UserId { get; set; }
    public long RoleId { get; set; }
}
