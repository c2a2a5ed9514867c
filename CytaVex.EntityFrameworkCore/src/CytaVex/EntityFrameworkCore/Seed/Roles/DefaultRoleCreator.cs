/*
 * Finds a role by tenant and name, creating and saving it when absent, and returns it so callers
 * can use its Id.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;
using CytaVex.Authorization.Roles;

namespace CytaVex.EntityFrameworkCore.Seed.Roles
{
    public class DefaultRoleCreator
    {
        private readonly PlatformDbContext _context;

        public DefaultRoleCreator(PlatformDbContext context)
        {
            _context = context;
        }

        public Role Create(string roleName, int? tenantId)
        {
            return AddRoleIfNotExists(roleName, tenantId);
        }

        private Role AddRoleIfNotExists(string roleName, int? tenantId)
        {
            // Query filters are bypassed so that hidden roles still match.
            var role = _context.Roles.IgnoreQueryFilters()
                .FirstOrDefault(r => r.TenantId == tenantId && r.Name == roleName);

            if (role == null)
            {
                // New roles reuse the name as display name and are flagged static and default;
                // existing roles keep their flags.
                role = _context.Roles.Add(new Role(tenantId, roleName, roleName) { IsStatic = true, IsDefault = true })
                    .Entity;
                _context.SaveChanges();
            }

            return role;
        }
    }
}
