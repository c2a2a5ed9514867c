namespace CytaVex.Roles.Dto;

/// <summary>
/// A permission a role may grant, e.g. Permissions.Settings.Users.Update.
/// </summary>
public class PermissionDto
{
    public string Name { get; set; }
}
