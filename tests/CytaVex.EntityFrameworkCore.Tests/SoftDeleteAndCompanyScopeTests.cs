/*
 * Checks two rules that repository queries apply. Soft delete hides a row but keeps it, with the
 * deleting user and the time. Company scope shows, stamps and allows writes only for
 * AppSession.CompanyId. Each test writes in one scope and reads back in another, so results come
 * from the database. IgnoreQueryFilters on the context shows what the repositories hide.
 */
using CytaVex.Accounting;
using CytaVex.Authorization;
using CytaVex.Clients;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore.Tests;

public sealed class SoftDeleteAndCompanyScopeTests : IClassFixture<TestDatabase>
{
    private readonly TestDatabase _db;

    public SoftDeleteAndCompanyScopeTests(TestDatabase db) => _db = db;

    [Fact]
    public async Task A_deleted_row_is_hidden_but_kept_and_a_hard_delete_removes_it()
    {
        await _db.StartAsync();
        AppSession.UserId = 1;
        Guid softId, hardId;
        using (var scope = _db.Services.CreateScope())
        {
            var tags = scope.ServiceProvider.GetRequiredService<IRepository<Tag, Guid>>();
            // The first two tags by name are used, so the seed must hold at least two: the first
            // is soft-deleted and saved, the second is hard-deleted.
            var all = await tags.GetAll().OrderBy(t => t.Name).Take(2).ToListAsync();
            (softId, hardId) = (all[0].Id, all[1].Id);
            await tags.DeleteAsync(all[0]);
            await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
            // No save follows the hard delete, yet the next scope expects the row to be gone, so
            // HardDeleteAsync takes effect on its own.
            await tags.HardDeleteAsync(all[1]);
        }

        using (var scope = _db.Services.CreateScope())
        {
            var tags = scope.ServiceProvider.GetRequiredService<IRepository<Tag, Guid>>();
            Assert.False(await tags.GetAll().AnyAsync(t => t.Id == softId || t.Id == hardId));

            var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            var kept = await context.Set<Tag>().IgnoreQueryFilters().SingleAsync(t => t.Id == softId);
            Assert.True(kept.IsDeleted);
            // The deleter is the AppSession.UserId of 1 set at the start of the test.
            Assert.Equal(1, kept.DeleterUserId);
            Assert.NotNull(kept.DeletionTime);
            Assert.False(await context.Set<Tag>().IgnoreQueryFilters().AnyAsync(t => t.Id == hardId));
        }
    }

    [Fact]
    public async Task A_company_sees_and_writes_only_its_own_rows()
    {
        await _db.StartAsync();
        // Only companyB gets its id here, so the VAT rate below can refer to it before the company
        // is saved; companyA is read inside the scope.
        Guid companyA, companyB = Guid.NewGuid();
        // The start selects the seeded company; the second company is set up outside any.
        AppSession.CompanyId = null;
        using (var scope = _db.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            // SingleAsync needs the seed to hold exactly one company at this point.
            companyA = await context.Companies.Select(c => c.Id).SingleAsync();
            context.Companies.Add(new CytaVex.Company.Company { Id = companyB, Name = "Autre société" });
            context.Set<VatRateSetting>().Add(new VatRateSetting { CompanyId = companyB, Name = "Taux B", Percent = 5, EffectiveFrom = AlgerianRates.Always });
            await context.SaveChangesAsync();
        }

        AppSession.CompanyId = companyA;
        using (var scope = _db.Services.CreateScope())
        {
            var rates = scope.ServiceProvider.GetRequiredService<IRepository<VatRateSetting, Guid>>();
            var visible = await rates.GetAll().ToListAsync();
            // Only company A's rows come back: as many as AlgerianRates.Named, and none of them
            // the rate added for company B.
            Assert.Equal(AlgerianRates.Named.Count, visible.Count);
            Assert.All(visible, r => Assert.Equal(companyA, r.CompanyId));

            // A new row is stamped with the current company.
            var added = await rates.InsertAsync(new VatRateSetting { Name = "Taux A", Percent = 7, EffectiveFrom = AlgerianRates.Always });
            await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
            Assert.Equal(companyA, added.CompanyId);

            // Another company's row cannot be changed from here.
            var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            // IgnoreQueryFilters still reaches company B's row for reading, but saving a change to
            // it from company A's scope throws InvalidOperationException.
            var foreign = await context.Set<VatRateSetting>().IgnoreQueryFilters().SingleAsync(r => r.CompanyId == companyB);
            foreign.Percent = 6;
            await Assert.ThrowsAsync<InvalidOperationException>(() => context.SaveChangesAsync());
        }
    }
}
