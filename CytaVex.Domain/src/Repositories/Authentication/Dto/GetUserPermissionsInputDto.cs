namespace CytaVex.Repositories.Authentication.Dto;

/// <summary>
/// Asks for the permissions of a role (RoleId), on behalf of a user (UserId).
/// </summary>
public class GetUserPermissionsInputDto
{
    public long? UserId { get; set; }

    public long? RoleId { get; set; }
}
