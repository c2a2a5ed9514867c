/*
 * Ensures a tenant whose tenancy name is "Default" exists, creating it as active with the same
 * display name when it is missing, so running the seed again adds nothing.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.MultiTenancy;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization.Users;

namespace CytaVex.EntityFrameworkCore.Seed.Tenants;

public class DefaultTenantBuilder
{
    private const string DefaultTenantName = "Default";

    private readonly PlatformDbContext _context;

    public DefaultTenantBuilder(PlatformDbContext context)
    {
        _context = context;
    }

    public void Create()
    {
        CreateDefaultTenant();
    }


    private void CreateDefaultTenant()
    {
        // Query filters are bypassed so a row hidden by them still counts as present and no
        // duplicate is added.
        var defaultTenant = _context.Tenants.IgnoreQueryFilters().FirstOrDefault(t => t.TenancyName == DefaultTenantName);

        if (defaultTenant is null)
        {
            defaultTenant = new Tenant
            {
                TenancyName = DefaultTenantName,
                Name = DefaultTenantName,
                IsActive = true,
            };
            _context.Tenants.Add(defaultTenant);
            _context.SaveChanges();
        }
    }
}
