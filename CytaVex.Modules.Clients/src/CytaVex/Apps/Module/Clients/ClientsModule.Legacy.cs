/*
 * Registers this assembly's types in the ABP container by convention and its AutoMapper profiles
 * during module initialization.
 */
namespace cytaVex.apps.Module.Clients
{
    using Abp.Modules;
    using Abp.Reflection.Extensions;
    using cytaVex.apps.MVVM;
    using cytaVex.apps.MVVM.Startup;
    using System.Reflection;

    /// <summary>
    /// ABP starts these modules first, so MVVM services and AutoMapper exist before Initialize
    /// runs.
    /// </summary>
    [DependsOn(
        typeof(CytaVexAppsMvvmModule),
        typeof(Abp.AutoMapper.AbpAutoMapperModule)
    )]
    public class ClientsModule : AbpModule
    {
        public override void Initialize()
        {
            Assembly thisAssembly = typeof(ClientsModule).GetAssembly();

            IocManager.RegisterAssemblyByConvention(thisAssembly);

            AutoMapperConfiguration.RegisterAutoMapperProfiles(thisAssembly);
        }
    }
}
