/*
 * The ABP core module. PreInitialize sets auditing, entity types, multi-tenancy, roles, settings,
 * languages and encryption before any module initializes. Initialize registers this assembly's
 * classes by convention, and PostInitialize records the startup time once the container is built.
 */
using Abp.Dependency;
using Abp.Localization;
using Abp.Modules;
using Abp.Reflection.Extensions;
using cytaVex.Configuration;
using Abp.Zero.Configuration;
using cytaVex.Authorization.Roles;
using cytaVex.Authorization.Users;
using Abp.Configuration.Startup;
using Abp.Domain;
using Abp.Domain.Uow;
using Abp.Runtime.Security;
using Abp.Timing;
using Abp.Zero;
using cytaVex.MultiTenancy;
using cytaVex.Timing;
using cytaVex.Repositories.Authentication.Dto;

namespace cytaVex;

[DependsOn(typeof(AbpZeroCoreModule))]
public class cytaVexCoreModule : AbpModule
{
    public override void PreInitialize()
    {
        // Audit entries are written even for calls with no logged-in user.
        Configuration.Auditing.IsEnabledForAnonymousUsers = true;


        Configuration.Auditing.IsEnabled = true;
        // Puts CustomAuditingStore in place of ABP's audit store; it skips Get methods and labels
        // each entry.
        Configuration.ReplaceService<Abp.Auditing.IAuditingStore, CustomAuditingStore>();

        //Declare entity types
        Configuration.Modules.Zero().EntityTypes.Tenant = typeof(Tenant);
        Configuration.Modules.Zero().EntityTypes.Role = typeof(Role);
        Configuration.Modules.Zero().EntityTypes.User = typeof(User);

        Configuration.MultiTenancy.IsEnabled = cytaVexConsts.MultiTenancyEnabled;

        //Configure roles
        AppRoleConfig.Configure(Configuration.Modules.Zero().RoleManagement);

        //Adding setting providers
        Configuration.Settings.Providers.Add<AppSettingProvider>();

        //Languages
        Configuration.Localization.Languages.Add(new LanguageInfo("fa", "فارسی", "famfamfam-flags ir"));

        // Setting encryption and SimpleStringCipher both take the pass phrase from cytaVexConsts.
        Configuration.Settings.SettingEncryptionConfiguration.DefaultPassPhrase = cytaVexConsts.DefaultPassPhrase;
        SimpleStringCipher.DefaultPassPhrase = cytaVexConsts.DefaultPassPhrase;
    }

    public override void Initialize()
    {
        IocManager.RegisterAssemblyByConvention(typeof(cytaVexCoreModule).GetAssembly());
    }


    public override void PostInitialize()
    {
        // Resolves the AppTimes singleton and stamps it with Clock.Now, after Initialize has
        // registered it.
        IocManager.Resolve<AppTimes>().StartupTime = Clock.Now;
    }
}
