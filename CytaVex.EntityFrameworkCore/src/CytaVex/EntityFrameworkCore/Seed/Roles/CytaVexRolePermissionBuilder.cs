/*
 * Creates the Admin and User roles without a tenant, brings each role's granted permissions in
 * line with its allowed list, then creates one default user per role. The order matters: both
 * roles must exist and be saved first, because their Id values are passed to the permission and
 * user steps.
 */
using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using CytaVex.EntityFrameworkCore.Seed.Roles.Permissions;
using CytaVex.EntityFrameworkCore.Seed.Users;
using System.Linq;

namespace CytaVex.EntityFrameworkCore.Seed.Roles
{
    public class CytaVexRolePermissionBuilder
    {
        private readonly PlatformDbContext _context;

        public CytaVexRolePermissionBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            // A null tenant id makes both roles host-level. If a role with that name already
            // exists, it is returned instead of a new one.
            var adminRole = new DefaultRoleCreator(_context).Create("Admin", null);
            var userRole = new DefaultRoleCreator(_context).Create("User", null);
            var permissions = RolePermissions.AllPermissions.ToList();
            // Each role's allowed list is checked against the full permission list: permissions
            // outside the list are revoked and the allowed ones are granted.
            new DefaultRolePermissionsCreator(_context).Create(adminRole, permissions, RolePermissions.AllPermissions, null);
            new DefaultRolePermissionsCreator(_context).Create(userRole, permissions, RolePermissions.UserPermissions, null);
            new DefaultUserBuilder(_context).CreateDefaultUserIfNotExist("admin", "admin@realestate.example", "Admin", "CytaVex", "admin", null, adminRole.Id);
            new DefaultUserBuilder(_context).CreateDefaultUserIfNotExist("user", "user@realestate.example", "User", "CytaVex", "user", null, userRole.Id);
        }
    }
}
