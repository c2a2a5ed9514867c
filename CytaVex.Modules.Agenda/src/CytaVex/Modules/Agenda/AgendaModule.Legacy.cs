/*
 * Plugs the agenda module into ABP startup: it declares two module dependencies, and on
 * initialization it registers this assembly's services and mapping profiles.
 */
using Abp.AutoMapper;
using Abp.Dependency;
using Abp.Modules;
using Abp.Reflection.Extensions;
using cytaVex.apps.MVVM;
using System.Reflection;
using cytaVex.apps.MVVM.Startup;

namespace cytaVex.Modules.Agenda
{
    [DependsOn(
        typeof(CytaVexAppsMvvmModule), 
        typeof(AbpAutoMapperModule)
        )]
    public class AgendaModule : AbpModule
    {
        public override void Initialize()
        {
            Assembly assembly = typeof(AgendaModule).GetAssembly();
            // Adds this assembly's conventionally marked types to the container.
            this.IocManager.RegisterAssemblyByConvention(assembly);
            AutoMapperConfiguration.RegisterAutoMapperProfiles(assembly);
        }
    }
}
