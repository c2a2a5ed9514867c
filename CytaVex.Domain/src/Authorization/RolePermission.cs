using System.Runtime.CompilerServices;

namespace CytaVex.Authorization;

/// <summary>Grants a specific permission to a role.</summary>
public class RolePermission
{
    /// <summary>Gets or sets the row number.</summary>
    public long Id { get; set; }

    /// <summary>Gets or sets the number of the owning role.</summary>
    public long RoleId { get; set; }

    /// <summary>Gets or sets the permission name.</summary>
    public string? Name { get; set; }

    /// <summary>Gets or sets the owning role.</summary>
    public Roles.Role? Role { get; set; }

    /// <summary>Gets or sets whether access is granted.</summary>
    public bool IsGranted { get; set; } = true;
}
