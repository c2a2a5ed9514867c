/*
 * Ensures a default tenant row exists: Create looks it up by tenancy name and, only when none is
 * found, inserts one and saves at once, so repeated runs add nothing.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using cytaVex.EntityFrameworkCore.Seed.Host;
using cytaVex.MultiTenancy;

namespace cytaVex.EntityFrameworkCore.Seed.Tenants
{
    public class DefaultTenantBuilder
    {
        private readonly cytaVexDbContext _context;
        public DefaultTenantBuilder(cytaVexDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            CreateDefaultTenant();



        }

        private void CreateDefaultTenant()
        {
            //Default tenant

            var defaultTenant = _context.Tenants.IgnoreQueryFilters().FirstOrDefault(t => t.TenancyName == MultiTenancy.Tenant.DefaultTenantName);


            if (defaultTenant == null)
            {
                defaultTenant = new Tenant(MultiTenancy.Tenant.DefaultTenantName, MultiTenancy.Tenant.DefaultTenantName);

                // IgnoreQueryFilters here and in the lookup means soft-deleted or filtered rows
                // still count; with no "Standard" edition the tenant is saved with EditionId
                // unset.
                var defaultEdition = _context.Editions.IgnoreQueryFilters().FirstOrDefault(e => e.Name == "Standard");
                if (defaultEdition != null)
                {
                    defaultTenant.EditionId = defaultEdition.Id;
                }

                _context.Tenants.Add(defaultTenant);
                _context.SaveChanges();


            }
        }
    }
}
