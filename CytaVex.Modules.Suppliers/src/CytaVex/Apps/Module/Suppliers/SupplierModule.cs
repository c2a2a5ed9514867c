/*
 * Registers this assembly's types with ABP dependency injection by convention, then passes the
 * same assembly to AutoMapper profile registration during module initialization.
 */
using System.Reflection;
using Abp.AutoMapper;
using Abp.Modules;
using Abp.Reflection.Extensions;
using cytaVex.apps.MVVM;
using cytaVex.apps.MVVM.Startup;

namespace cytaVex.apps.Module.Suppliers;

/// <summary>
/// ABP initializes the listed modules before this one.
/// </summary>
[DependsOn(typeof(CytaVexAppsMvvmModule), typeof(AbpAutoMapperModule))]
public class SupplierModule : AbpModule
{
    public override void Initialize()
    {
        var thisAssembly = typeof(SupplierModule).GetAssembly();
        IocManager.RegisterAssemblyByConvention(thisAssembly);
        AutoMapperConfiguration.RegisterAutoMapperProfiles(thisAssembly);
    }
}
