/*
 * Registers this assembly's classes with ABP's container by convention and its AutoMapper profiles
 * during module initialization.
 */
using Abp.Modules;
using Abp.Reflection.Extensions;


namespace cytaVex.Modules.Settings;

public class SettingsModule : AbpModule
{
    public override void Initialize()
    {
        var assembly = typeof(SettingsModule).GetAssembly();
        IocManager.RegisterAssemblyByConvention(assembly);
        // Scans the same assembly used for container registration.
        apps.MVVM.Startup.AutoMapperConfiguration.RegisterAutoMapperProfiles(assembly);
    }
}
