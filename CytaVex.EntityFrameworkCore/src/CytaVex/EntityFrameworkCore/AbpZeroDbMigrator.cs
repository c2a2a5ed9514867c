using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.MultiTenancy;
using Abp.Zero.EntityFrameworkCore;
using cytaVex.Authorization.Roles;
using cytaVex.Authorization.Users;
using cytaVex.MultiTenancy;

namespace cytaVex.EntityFrameworkCore
{
    /// <summary>
    /// Binds the ABP Zero migrator to this context so host and per-tenant databases are migrated
    /// with the cytaVexDbContext model.
    /// </summary>
    public class AbpZeroDbMigrator : AbpZeroDbMigrator<cytaVexDbContext>
    {
        public AbpZeroDbMigrator(
            IUnitOfWorkManager unitOfWorkManager,
            IDbPerTenantConnectionStringResolver connectionStringResolver,
            IDbContextResolver dbContextResolver) :
            base(unitOfWorkManager, connectionStringResolver,dbContextResolver)
        {
        }
    }
}
