/*
 * Closes ABP's tenant manager over the application's Tenant and User types and passes the tenant
 * and feature repositories, EditionManager and feature value store straight to the base.
 */
using Abp.Application.Features;
using Abp.Domain.Repositories;
using Abp.MultiTenancy;
using cytaVex.Authorization.Users;
using cytaVex.Editions;

namespace cytaVex.MultiTenancy;

public class TenantManager : AbpTenantManager<Tenant, User>
{
    public TenantManager(
        IRepository<Tenant> tenantRepository, 
        IRepository<TenantFeatureSetting, long> tenantFeatureRepository, 
        EditionManager editionManager,
        IAbpZeroFeatureValueStore featureValueStore) 
        : base(
            tenantRepository, 
            tenantFeatureRepository, 
            editionManager,
            featureValueStore)
    {
    }
}
