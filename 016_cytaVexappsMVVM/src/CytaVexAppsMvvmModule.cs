using Abp.AutoMapper;
using Abp.Modules;
using Abp.Reflection.Extensions;
using cytaVex.apps.MVVM.Startup;

namespace cytaVex.apps.MVVM;

[DependsOn(typeof(cytaVexApplicationModule), typeof(AbpAutoMapperModule))]
public class CytaVexAppsMvvmModule : AbpModule
{
    /// <summary>
    /// Registers this assembly's components with the container and queues its AutoMapper profiles;
    /// the mapper itself is built only when ConfigureAutoMapper runs.
    /// </summary>
    public override void Initialize()
    {
        var thisAssembly = typeof(CytaVexAppsMvvmModule).GetAssembly();

        IocManager.RegisterAssemblyByConvention(thisAssembly);

        AutoMapperConfiguration.RegisterAutoMapperProfiles(thisAssembly);
    }
}
