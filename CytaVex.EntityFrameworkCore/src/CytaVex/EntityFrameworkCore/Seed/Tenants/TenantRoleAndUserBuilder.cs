/*
 * Sets up one tenant's Admin role, grants it every permission available on the tenant side, and
 * creates the tenant's admin user assigned to that role. Each step looks for existing data first,
 * so rerunning it only fills gaps. The role is saved before permissions and the user are created,
 * because both need its generated Id. The user is saved before its role link for the same reason.
 */
using System.Linq;
using Abp.Authorization;
using Abp.Authorization.Roles;
using Abp.Authorization.Users;
using Abp.MultiTenancy;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using cytaVex.Authorization;
using cytaVex.Authorization.Roles;
using cytaVex.Authorization.Users;
using Microsoft.Extensions.Options;

namespace cytaVex.EntityFrameworkCore.Seed.Tenants
{
    public class TenantRoleAndUserBuilder
    {
        private readonly cytaVexDbContext _context;
        private readonly int _tenantId;

        public TenantRoleAndUserBuilder(cytaVexDbContext context, int tenantId)
        {
            _context = context;
            _tenantId = tenantId;
        }

        public void Create()
        {
            CreateRolesAndUsers();
        }

        private void CreateRolesAndUsers()
        {
            //Admin role
            var adminRole = _context.Roles.IgnoreQueryFilters().FirstOrDefault(r => r.TenantId == _tenantId && r.Name == "Admin");
            if (adminRole == null)
            {
                adminRole = _context.Roles.Add(new Role(_tenantId, "Admin", "Admin") { IsStatic = true }).Entity;
                _context.SaveChanges();
            }

            //admin role gets all permissions except host-specific permissions
            var grantedPermissions = _context.Permissions.IgnoreQueryFilters()
                .OfType<RolePermissionSetting>()
                .Where(p => p.TenantId == _tenantId && p.RoleId == adminRole.Id)
                .Select(p => p.Name)
                .ToList();

            // grantedPermissions holds every stored setting name for this role, granted or not, so
            // a permission set to denied earlier is not added again. HasFlag keeps permissions
            // marked tenant-only or both sides.
            var permissions = PermissionFinder
                .GetAllPermissions(new cytaVexAuthorizationProvider())
                .Where(p => p.MultiTenancySides.HasFlag(MultiTenancySides.Tenant) &&
                            !grantedPermissions.Contains(p.Name))
                .ToList();

            if (permissions.Any())
            {
                _context.Permissions.AddRange(
                    permissions.Select(permission => new RolePermissionSetting
                    {
                        TenantId = _tenantId,
                        Name = permission.Name,
                        IsGranted = true,
                        RoleId = adminRole.Id
                    })
                );
                _context.SaveChanges();
            }

            //admin user
            var adminUser = _context.Users.IgnoreQueryFilters().FirstOrDefault(u => u.TenantId == _tenantId && u.UserName == AbpUserBase.AdminUserName);
            // The admin user is created only once. If it already exists, neither its password nor
            // its role link is touched.
            if (adminUser == null)
            {
                adminUser = User.CreateTenantAdminUser(_tenantId, "admin@defaulttenant.com");
                // The fixed password is hashed by a PasswordHasher built with default options, so
                // only the hash is stored on the user.
                adminUser.Password = new PasswordHasher<User>(new OptionsWrapper<PasswordHasherOptions>(new PasswordHasherOptions())).HashPassword(adminUser, "123qwe");
                adminUser.IsEmailConfirmed = true;
                adminUser.IsActive = true;

                _context.Users.Add(adminUser);
                // Saving first gives the user its generated Id, which the UserRole row below
                // needs.
                _context.SaveChanges();

                //Assign Admin role to admin user
                _context.UserRoles.Add(new UserRole(_tenantId, adminUser.Id, adminRole.Id));
                _context.SaveChanges();
            }
        }
    }
}
