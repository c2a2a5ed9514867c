namespace CytaVex.Repositories.Authentication.Dto;

/// <summary>
/// One permission name of a role, with whether it is granted.
/// </summary>
public class GetUserPermissionsDto
{
    public string Name { get; set; }
    public long RoleId { get; set; }
    public bool IsGranted { get; set; }
}
