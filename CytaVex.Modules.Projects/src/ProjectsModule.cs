/*
 * When ABP initializes this module, its own assembly is registered with the IoC container by
 * convention and then handed to the AutoMapper profile setup.
 */
using Abp.AutoMapper;
using Abp.Configuration.Startup;
using Abp.Modules;
using Abp.Reflection.Extensions;
using cytaVex.apps.MVVM.Startup;

namespace cytaVex.Modules.Projects
{
    public class ProjectsModule : AbpModule
    {
        public override void Initialize()
        {
            var thisAssembly = typeof(ProjectsModule).GetAssembly();
            IocManager.RegisterAssemblyByConvention(thisAssembly);
            AutoMapperConfiguration.RegisterAutoMapperProfiles(thisAssembly);
        }
    }
}
