/*
 * Wires ASP.NET Core Identity through ABP with the application's own tenant, user, role, manager,
 * store and validator types.
 */
using Abp.Authorization;
using cytaVex.Authorization;
using cytaVex.Authorization.Roles;
using cytaVex.Authorization.Users;
using cytaVex.Editions;
using cytaVex.MultiTenancy;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace cytaVex.Identity;

public static class IdentityRegistrar
{
    public static IdentityBuilder Register(IServiceCollection services)
    {
        // Logging is added first because the security stamp validator registered below takes an
        // ILoggerFactory.
        services.AddLogging();

        // Each Add call puts an application type in place of the ABP default, and the builder is
        // returned so the caller can chain more identity setup.
        return services.AddAbpIdentity<Tenant, User, Role>()
            .AddAbpTenantManager<TenantManager>()
            .AddAbpUserManager<UserManager>()
            .AddAbpRoleManager<RoleManager>()
            .AddAbpEditionManager<EditionManager>()
            .AddAbpUserStore<UserStore>()
            .AddAbpRoleStore<RoleStore>()
            .AddAbpLogInManager<LogInManager>()
            .AddAbpSignInManager<SignInManager>()
            .AddAbpSecurityStampValidator<SecurityStampValidator>()
            .AddAbpUserClaimsPrincipalFactory<UserClaimsPrincipalFactory>()
            .AddPermissionChecker<PermissionChecker>()
            .AddDefaultTokenProviders();
    }
}
