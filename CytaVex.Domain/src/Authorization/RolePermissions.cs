/*
 * Collects permission names by reflection over the string fields of PermissionNames, keeping only
 * names under the "Permissions." prefix, and derives a narrower list for ordinary users. Both
 * lists are shared mutable statics. RegisterModulePermissions appends to AllPermissions and
 * rebuilds UserPermissions in place, so holders of either list see the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CytaVex.Authorization;

/// <summary>Permission name lists under the "Permissions." prefix, read from <see cref="PermissionNames"/>.</summary>
public static class RolePermissions
{
    /// <summary>
    /// Must stay above the other static fields. Initializers run in text order, and building
    /// UserPermissions reads this list, so moving it lower would leave it null during type
    /// initialization.
    /// </summary>
    private static readonly List<string> ExcludedPermissionsFromUser = GetExcludedPermissionsFromUser();

    /// <summary>All known permission names.</summary>
    public static readonly List<string> AllPermissions = GetAllPermissions();

    /// <summary>The permission names available to ordinary users.</summary>
    public static readonly List<string> UserPermissions = GetUserPermissions();

    /// <summary>Adds module permission names.</summary>
    public static void RegisterModulePermissions(IEnumerable<string> permissionNames)
    {
        var added = false;
        foreach (var permission in permissionNames)
        {
            // Blank, unprefixed and already known names are skipped, so repeating the same input
            // adds nothing.
            if (string.IsNullOrWhiteSpace(permission) || !permission.StartsWith("Permissions."))
                continue;
            if (AllPermissions.Contains(permission))
                continue;

            AllPermissions.Add(permission);
            added = true;
        }

        if (!added)
            return;

        // The list is refilled rather than replaced because the field is readonly and callers may
        // share the instance.
        UserPermissions.Clear();
        UserPermissions.AddRange(BuildUserPermissions(AllPermissions));
    }

    /// <summary>
    /// FlattenHierarchy includes inherited public static fields, and const fields are read with
    /// GetValue(null).
    /// </summary>
    private static List<string> GetAllPermissions() =>
        typeof(PermissionNames)
            .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
            .Where(field => field.FieldType == typeof(string))
            .Select(field => (string)field.GetValue(null)!)
            .Where(permission => !string.IsNullOrWhiteSpace(permission) && permission.StartsWith("Permissions."))
            .ToList();

    private static List<string> GetUserPermissions() => BuildUserPermissions(GetAllPermissions());

    private static List<string> BuildUserPermissions(IEnumerable<string> permissions)
    {
        var allowed = permissions.Where(permission => !ExcludedPermissionsFromUser.Contains(permission)).ToList();
        var allowedSet = new HashSet<string>(allowed);
        var result = new List<string>();
        foreach (var permission in allowed)
        {
            var parts = permission.Split('.');
            // Three-part names are kept. Of four-part names only those ending in View, in any
            // case, survive, so Create, Update and Delete entries fall out. Given
            // Permissions.Sales.Orders.View, Permissions.Sales.Orders.Delete and
            // Permissions.Sales.Orders, the result is Permissions.Sales.Orders, then
            // Permissions.Sales.Orders.View.
            if (parts.Length == 3)
            {
                if (!result.Contains(permission))
                    result.Add(permission);
            }
            else if (parts.Length == 4 && parts[3].Equals("View", StringComparison.OrdinalIgnoreCase))
            {
                var parent = string.Join(".", parts.Take(3));
                // The parent is added ahead of its View only if it passed the exclusion filter, so
                // an excluded group is never brought back through its View name.
                if (allowedSet.Contains(parent) && !result.Contains(parent))
                    result.Add(parent);
                if (!result.Contains(permission))
                    result.Add(permission);
            }
        }

        return result;
    }

    private static List<string> GetExcludedPermissionsFromUser() => new List<string>
    {
        "Permissions.Settings.CompanySettings",
        "Permissions.Settings.CompanySettings.View",
        "Permissions.Settings.CompaniesManager",
        "Permissions.Settings.CompaniesManager.View",
        "Permissions.Settings.CompaniesManager.Create",
        "Permissions.Settings.CompaniesManager.Update",
        "Permissions.Settings.CompaniesManager.Delete",
        "Permissions.Settings.Roles",
        "Permissions.Settings.Roles.View",
        "Permissions.Settings.Roles.Create",
        "Permissions.Settings.Roles.Update",
        "Permissions.Settings.Roles.Delete",
        "Permissions.Settings.Printing",
        "Permissions.Settings.Printing.View",
        "Permissions.Settings.Printing.Create",
        "Permissions.Settings.Printing.Update",
        "Permissions.Settings.Printing.Delete",
        "Permissions.Settings.Documents",
        "Permissions.Settings.Documents.View",
        "Permissions.Settings.Documents.Create",
        "Permissions.Settings.Documents.Update",
        "Permissions.Settings.Documents.Delete",
        "Permissions.Settings.Logs",
        "Permissions.Settings.Logs.View",
    };
}
