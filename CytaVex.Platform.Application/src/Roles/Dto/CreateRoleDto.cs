using System.Collections.Generic;

namespace CytaVex.Roles.Dto;

/// <summary>
/// A new role and the permissions it grants.
/// </summary>
public class CreateRoleDto
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public List<string> GrantedPermissions { get; set; } = [];
}
