/*
 * Closes ABP's security stamp validator over the application's Tenant, Role and User types and its
 * SignInManager, adding no behaviour of its own; IdentityRegistrar registers it as the validator.
 */
using Abp.Authorization;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Runtime.Security;
using Abp.Runtime.Session;
using cytaVex.Authorization;
using cytaVex.Authorization.Roles;
using cytaVex.Authorization.Users;
using cytaVex.MultiTenancy;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace cytaVex.Identity;

public class SecurityStampValidator : AbpSecurityStampValidator<Tenant, Role, User>
{
    public SecurityStampValidator(IOptions<SecurityStampValidatorOptions> options, SignInManager signInManager, ISystemClock systemClock, ILoggerFactory loggerFactory, IUnitOfWorkManager unitOfWorkManager) : base(options, signInManager, systemClock, loggerFactory, unitOfWorkManager)
    {
    }
}
