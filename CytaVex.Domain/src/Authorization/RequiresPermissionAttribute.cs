using System;

namespace CytaVex.Authorization;

/// <summary>
/// Declares that the controller/action requires the specified permission.
/// Validation against the effective permissions is performed elsewhere; this attribute
/// is purely declarative and does not itself validate anything.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
public sealed class RequiresPermissionAttribute : Attribute
{
    /// <summary>Permission name (see <see cref="RolePermissions"/>).</summary>
    public string Permission { get; }

    /// <summary>
    /// The name is stored as given; it is neither checked for the "Permissions." prefix nor
    /// compared with the known lists.
    /// </summary>
    public RequiresPermissionAttribute(string permission)
    {
        Permission = permission;
    }
}
