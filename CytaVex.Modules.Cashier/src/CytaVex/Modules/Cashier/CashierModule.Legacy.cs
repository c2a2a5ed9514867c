/*
 * Registers the cashier assembly with ABP when the module initializes: its classes go into the IoC
 * container by convention, then its AutoMapper profiles are registered.
 */
using Abp.AutoMapper;
using Abp.Modules;
using Abp.Reflection.Extensions;
using cytaVex.apps.MVVM;
using Avalonia.ReactiveUI;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace cytaVex.Modules.Cashier
{
    [DependsOn(
        typeof(CytaVexAppsMvvmModule),
        typeof(AbpAutoMapperModule)
    )]
    public class CashierModule : AbpModule
    {
        public override void Initialize()
        {
            var thisAssembly = typeof(CashierModule).GetAssembly();

            IocManager.RegisterAssemblyByConvention(thisAssembly);
            // Scans the same assembly as the registration above, so only this module's profiles
            // are added.
            cytaVex.apps.MVVM.Startup.AutoMapperConfiguration.RegisterAutoMapperProfiles(thisAssembly);
        }
    }
}
