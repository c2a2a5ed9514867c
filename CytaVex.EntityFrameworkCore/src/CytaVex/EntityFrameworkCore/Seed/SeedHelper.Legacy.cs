/*
 * Seeds the host database in one pass: the resolver overload opens a unit of work, gets the
 * host-side cytaVexDbContext and passes it to the context overload, which runs a fixed sequence of
 * builders against that single context. Every builder receives the same context, so the entities
 * they add share one change tracker. The unit of work is completed only after the whole sequence
 * returns.
 */
using System;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Uow;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using cytaVex.EntityFrameworkCore.Seed.Cashier;
using cytaVex.EntityFrameworkCore.Seed.Categories;
using cytaVex.EntityFrameworkCore.Seed.Host;
using cytaVex.EntityFrameworkCore.Seed.Projects;
using cytaVex.EntityFrameworkCore.Seed.Roles;
using cytaVex.EntityFrameworkCore.Seed.Tenants;

namespace cytaVex.EntityFrameworkCore.Seed
{
    public static class SeedHelper
    {
        public static void SeedHostDb(IIocResolver iocResolver)
        {
            WithDbContext<cytaVexDbContext>(iocResolver, SeedHostDb);
        }

        public static void SeedHostDb(cytaVexDbContext context)
        {
            // Turns off automatic stamping of the current tenant id on added entities, so the
            // TenantId values each builder sets are kept.
            context.SuppressAutoSetTenantId = true;

            // Host seed
            new InitialHostDbBuilder(context).Create();

            // Default Tenant seed (in host database).

            new DefaultTenantBuilder(context).Create();
            // Runs after DefaultTenantBuilder has already saved the default tenant row; the
            // literal 1 is passed through unchanged.
            new TenantRoleAndUserBuilder(context, 1).Create();
            new CytaVexRolePermissionBuilder(context).Create();
            new DefaultApartmentTypeBuilder(context).Create();
            new DefaultApartmentFacadeBuilder(context).Create();
            new DefaultAppartmentModeBuilder(context).Create();
            new DefaultTagsBuilder(context).Create();
            new DefaultProfessionsBuilder(context).Create();
            new DefaultGroupsBuilder(context).Create();
            new DefaultCategoriesBuilder(context).Create();
            new DefaultCashierBuilder(context).Create();



        }

        private static void WithDbContext<TDbContext>(IIocResolver iocResolver, Action<TDbContext> contextAction)
            where TDbContext : DbContext
        {
            try
            {
                using (var uowManager = iocResolver.ResolveAsDisposable<IUnitOfWorkManager>())
                {
                    // Suppress runs the seed outside any ambient transaction; if contextAction
                    // throws, Complete is skipped.
                    using (var uow = uowManager.Object.Begin(System.Transactions.TransactionScopeOption.Suppress))
                    {
                        var context = uowManager.Object.Current.GetDbContext<TDbContext>(MultiTenancySides.Host);

                        contextAction(context);

                        uow.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is only written to the console, and throw rethrows the original
                // exception with its stack, so startup still fails.
                Console.WriteLine("Error in WithDbContext: " + ex.Message);
                throw;
            }
        }
    }
}
