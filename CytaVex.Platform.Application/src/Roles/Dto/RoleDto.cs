using System.Collections.Generic;
using CytaVex.Domain;

namespace CytaVex.Roles.Dto;

/// <summary>
/// A role, with the permissions it grants when read with its details.
/// </summary>
public class RoleDto : EntityDto<long>
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string NormalizedName { get; set; }
    public string Description { get; set; }
    public bool IsStatic { get; set; }
    public List<string> GrantedPermissions { get; set; } = [];
}
