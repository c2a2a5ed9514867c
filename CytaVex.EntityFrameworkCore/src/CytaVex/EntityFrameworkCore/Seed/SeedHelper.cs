/*
 * Seeds the host database by running builders in a fixed order against one shared context, each
 * through Create. The service-provider entry point resolves the context in its own scope, runs the
 * full seed and saves once. The context-only overloads never save, leaving that to the caller.
 */
using CytaVex.EntityFrameworkCore.Seed.Accounting;
using CytaVex.EntityFrameworkCore.Seed.Cashier;
using CytaVex.EntityFrameworkCore.Seed.Categories;
using CytaVex.EntityFrameworkCore.Seed.Host;
using CytaVex.EntityFrameworkCore.Seed.Projects;
using CytaVex.EntityFrameworkCore.Seed.Tenants;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace CytaVex.EntityFrameworkCore.Seed
{
    public static class SeedHelper
    {
        public static void SeedHostDb(IServiceProvider serviceProvider)
        {
            // The scope owns the resolved context and disposes it when the method returns, which
            // happens after SaveChanges.
            using var scope = serviceProvider.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            SeedHostDb(context);
            context.SaveChanges();
        }

        public static void SeedHostDb(PlatformDbContext context)
        {
            // Passing true means callers of this overload always get the optional builders as well
            // as the fixed ones.
            SeedHostDb(context, includeStaticSeeds: true);
        }

        /// <summary>
        /// Le seed statique (hôte, tenant, modes, tags, professions, groupes) est optionnel ;
        /// types et façades d'appartement, catégories, caisse et TVA sont toujours créés.
        /// </summary>
        public static void SeedHostDb(PlatformDbContext context, bool includeStaticSeeds)
        {
            if (includeStaticSeeds)
            {
                new InitialHostDbBuilder(context).Create();
                new DefaultTenantBuilder(context).Create();
                new DefaultAppartmentModeBuilder(context).Create();
                new DefaultTagsBuilder(context).Create();
                new DefaultProfessionsBuilder(context).Create();
                new DefaultGroupsBuilder(context).Create();
            }

            // Builders are invoked one after another on the same context with nothing saved
            // between them.
            new DefaultApartmentTypeBuilder(context).Create();
            new DefaultApartmentFacadeBuilder(context).Create();
            new DefaultCategoriesBuilder(context).Create();
            new DefaultCashierBuilder(context).Create();
            new DefaultVatRatesBuilder(context).Create();
        }
    }
}
