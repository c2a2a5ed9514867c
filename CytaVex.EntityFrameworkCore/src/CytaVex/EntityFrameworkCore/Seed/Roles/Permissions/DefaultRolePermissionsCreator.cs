/*
 * Brings a role's stored permission rows in line with an allowed list. Rows for names outside the
 * list are set to not granted, and rows for allowed names are set to granted. Allowed names with
 * no granted row on entry get a new granted row.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.EntityFrameworkCore.Seed.Roles.Permissions
{
    public class DefaultRolePermissionsCreator
    {
        private readonly PlatformDbContext _context;

        public DefaultRolePermissionsCreator(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create(Role role, List<string> allPermissions, List<string> allowedPermissions, int? tenantId)
        {
            AddRolePermissionsIfNotExists(role, allPermissions, allowedPermissions, tenantId);
        }

        private void AddRolePermissionsIfNotExists(Role role, List<string> allPermissions, List<string> allowedPermissions, int? tenantId)
        {
            // For example, all = {A, B, C} and allowed = {A, B} gives notAllowed = {C}.
            var notAllowedPermissions = allPermissions.Where(p => !allowedPermissions.Contains(p)).ToList();
            // This is captured before the updates below, so it reflects the granted state on
            // entry.
            var grantedPermissionNames = _context.RolePermissions
                .Where(p => p.RoleId == role.Id && p.IsGranted).Select(p => p.Name)
                .ToList();

            var permissionsToAdd = allowedPermissions.Where(permission => !grantedPermissionNames.Contains(permission)).ToList();

            // Rows are loaded and changed in memory; the tracked IsGranted changes are written on
            // the next SaveChanges of this context.
            _context.RolePermissions
                .Where(p => p.RoleId == role.Id && notAllowedPermissions.Contains(p.Name) && p.IsGranted)
                .ToList().ForEach(x => x.IsGranted = false);

            _context.RolePermissions
                .Where(p => p.RoleId == role.Id && allowedPermissions.Contains(p.Name) && !p.IsGranted)
                .ToList().ForEach(x => x.IsGranted = true);

            if (permissionsToAdd.Any())
            {
                // Continuing the example, if only A had a granted row on entry, one new row for B
                // is added with the role's Id.
                _context.RolePermissions.AddRange(
                    permissionsToAdd.Select(permission => new RolePermission
                    {
                        Name = permission,
                        IsGranted = true,
                        RoleId = role.Id
                    })
                );
                _context.SaveChanges();
            }
        }
    }
}
