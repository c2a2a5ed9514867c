using cytaVex.Authorization;
using cytaVex.Authorization.Roles;
using cytaVex.EntityFrameworkCore.Seed.Roles.Permissions;
using cytaVex.EntityFrameworkCore.Seed.Users;
using System.Linq;

namespace cytaVex.EntityFrameworkCore.Seed.Roles
{
    /// <summary>
    /// Seeds the host-level Admin and User roles, their permissions and one default account for
    /// each.
    /// </summary>
    public class CytaVexRolePermissionBuilder
    {
        private readonly cytaVexDbContext _context;

        public CytaVexRolePermissionBuilder(cytaVexDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            var adminRole = new DefaultRoleCreator(_context).Create("Admin", null);
            var userRole = new DefaultRoleCreator(_context).Create("User", null);
            // Only permissions available on the host side are considered, because both roles are
            // created with a null tenant.
            var permissions = PermissionFinder
                .GetAllPermissions(new cytaVexAuthorizationProvider()).Where(p => p.MultiTenancySides.HasFlag(Abp.MultiTenancy.MultiTenancySides.Host))
                .Select(p => p.Name)
                .ToList();
            // Each role's allowed list is checked against this host permission list: host
            // permissions outside the list are revoked and the allowed ones are granted.
            new DefaultRolePermissionsCreator(_context).Create(adminRole, permissions, RolePermissions.AdminRolePermissions, null);
            new DefaultRolePermissionsCreator(_context).Create(userRole, permissions, RolePermissions.UserRolePermissions, null);
            // Users are created after the roles so that adminRole.Id and userRole.Id already
            // exist.
            new DefaultUserBuilder(_context).CreateDefaultUserIfNotExist("admin", "admin@realestate.example", "Admin", "CytaVex", "admin", null, adminRole.Id);
            new DefaultUserBuilder(_context).CreateDefaultUserIfNotExist("user", "user@realestate.example", "User", "CytaVex", "user", null, userRole.Id);
        }
    }
}
