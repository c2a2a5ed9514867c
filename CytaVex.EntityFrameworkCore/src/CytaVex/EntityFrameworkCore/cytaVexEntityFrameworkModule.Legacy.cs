/*
 * Wires the database layer into ABP startup: PreInitialize registers cytaVexDbContext with SQL
 * Server, Initialize registers this assembly's classes by convention, and PostInitialize seeds the
 * host database. Context registration and seeding each run only when their skip flag is false.
 */
using Abp.Modules;
using Abp.Reflection.Extensions;
using Abp.Zero.EntityFrameworkCore;
using cytaVex.EntityFrameworkCore.Seed;

namespace cytaVex.EntityFrameworkCore
{
    [DependsOn(
        typeof(cytaVexCoreModule), 
        typeof(AbpZeroCoreEntityFrameworkCoreModule))]
    public class cytaVexEntityFrameworkModule : AbpModule
    {
        /* Used it tests to skip dbcontext registration, in order to use in-memory database of EF Core */
        public bool SkipDbContextRegistration { get; set; }

        public bool SkipDbSeed { get; set; }

        public override void PreInitialize()
        {
            if (!SkipDbContextRegistration)
            {
                Configuration.Modules.AbpEfCore().AddDbContext<cytaVexDbContext>(options =>
                {
                    // When ABP supplies an existing connection, the context reuses it rather than
                    // opening a new one from the connection string.
                    if (options.ExistingConnection != null)
                    {
                        cytaVexDbContextConfigurer.Configure(options.DbContextOptions, options.ExistingConnection);
                    }
                    else
                    {
                        cytaVexDbContextConfigurer.Configure(options.DbContextOptions, options.ConnectionString);
                    }
                });
            }
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(cytaVexEntityFrameworkModule).GetAssembly());
        }

        public override void PostInitialize()
        {
            // Seeding runs on every start unless disabled; the default tenant builder checks for
            // its row before inserting.
            if (!SkipDbSeed)
            {
                SeedHelper.SeedHostDb(IocManager);
            }
        }
    }
}
