/*
 * Checks the permission lists that the role permissions build. Every declared name carries the
 * Permissions. prefix. The user list keeps base and view permissions but drops create, update and
 * settings administration. Module permissions registered at run time join both lists by the same
 * rules, while names without the prefix are dropped.
 */
using CytaVex.Authorization;

namespace CytaVex.Domain.Tests;

public class RolePermissionsTests
{
    [Fact]
    public void AllPermissions_holds_every_declared_permission_name()
    {
        Assert.Contains(PermissionNames.Permissions_Users_Update, RolePermissions.AllPermissions);
        Assert.All(RolePermissions.AllPermissions, name => Assert.StartsWith("Permissions.", name));
    }

    [Fact]
    public void UserPermissions_keep_viewing_and_drop_changes_and_administration()
    {
        Assert.Contains("Permissions.Listings.Listings", RolePermissions.UserPermissions);
        Assert.Contains("Permissions.Listings.Listings.View", RolePermissions.UserPermissions);
        Assert.DoesNotContain("Permissions.Listings.Listings.Create", RolePermissions.UserPermissions);
        Assert.DoesNotContain("Permissions.Settings.Users.Update", RolePermissions.UserPermissions);
        Assert.DoesNotContain("Permissions.Settings.Roles.View", RolePermissions.UserPermissions);
    }

    [Fact]
    public void A_module_permission_joins_the_lists_and_a_name_without_the_prefix_is_ignored()
    {
        // Registration changes static lists, so the test module's names remain for any later test
        // in the same run.
        RolePermissions.RegisterModulePermissions(
            ["Permissions.TestModule.Gadgets", "Permissions.TestModule.Gadgets.View",
             "Permissions.TestModule.Gadgets.Delete", "TestModule.Gadgets.Export"]);

        Assert.Contains("Permissions.TestModule.Gadgets.Delete", RolePermissions.AllPermissions);
        Assert.DoesNotContain("TestModule.Gadgets.Export", RolePermissions.AllPermissions);
        Assert.Contains("Permissions.TestModule.Gadgets.View", RolePermissions.UserPermissions);
        Assert.DoesNotContain("Permissions.TestModule.Gadgets.Delete", RolePermissions.UserPermissions);
    }
}
