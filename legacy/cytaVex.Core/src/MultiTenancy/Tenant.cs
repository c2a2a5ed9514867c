/*
 * The application's tenant entity, built on ABP's tenant base with User as the user type.
 */
using Abp.MultiTenancy;
using cytaVex.Authorization.Users;

namespace cytaVex.MultiTenancy;

public class Tenant : AbpTenant<User>
{
    public Tenant()
    {            
    }

    public Tenant(string tenancyName, string name)
        : base(tenancyName, name)
    {
    }
}
