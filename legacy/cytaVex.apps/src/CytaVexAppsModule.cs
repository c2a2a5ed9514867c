/*
 * Configures the application's ABP module by declaring the application, Entity Framework and
 * feature modules that must load first, reading configuration from the folder that holds this
 * assembly, and registering services and mappings. ABP calls the constructor, then PreInitialize,
 * then Initialize, so the configuration built in the constructor is ready when the connection
 * string is set.
 */
using System.Reflection;
using Abp.AutoMapper;
using Abp.Dependency;
using Abp.Modules;
using Abp.Reflection.Extensions;
using Castle.Core.Logging;
using cytaVex.apps.DependencyInjection;
using cytaVex.apps.MVVM.Startup;
using cytaVex.Configuration;
using cytaVex.EntityFrameworkCore;
using cytaVex.Modules.Cashier;
using cytaVex.Modules.Projects;
using cytaVex.Modules.Settings;
using cytaVex.Modules.Suppliers;
using Microsoft.Extensions.Configuration;

namespace cytaVex.apps;

[DependsOn(
    typeof(cytaVexApplicationModule),
    typeof(cytaVexEntityFrameworkModule),
    typeof(apps.Module.Suppliers.SupplierModule),
    typeof(CashierModule),
    typeof(apps.Module.Clients.ClientsModule),
    typeof(ProjectsModule),
    typeof(SettingsModule),
    typeof(AbpAutoMapperModule))]
public class CytaVexAppsModule : AbpModule
{
    private readonly IConfigurationRoot _appConfiguration;

    public CytaVexAppsModule(cytaVexEntityFrameworkModule abpProjectNameEntityFrameworkModule)
    {
        // Seeding stays enabled on the injected Entity Framework module this module depends on.
        abpProjectNameEntityFrameworkModule.SkipDbSeed = false;
        _appConfiguration = AppConfigurations.Get(
            typeof(CytaVexAppsModule).GetAssembly().GetDirectoryPathOrNull()
        );
    }

    public override void PreInitialize()
    {
        // A configuration with no "Default" connection string yields null here.
        Configuration.DefaultNameOrConnectionString = _appConfiguration.GetConnectionString(
            "Default"
        );
    }

    public override void Initialize()
    {
        var thisAssembly = typeof(CytaVexAppsModule).GetAssembly();
        ServiceCollectionRegistrar.Register(IocManager);
        IocManager.RegisterAssemblyByConvention(thisAssembly);
        // Profiles from this assembly are collected before the mapper configuration is built.
        AutoMapperConfiguration.RegisterAutoMapperProfiles(thisAssembly);
        AutoMapperConfiguration.ConfigureAutoMapper();
    }
}
