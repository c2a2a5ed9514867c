/*
 * Treats one DI scope as a screen, so its repositories, unit of work and PlatformDbContext are all
 * resolved from that one scope. The first test starts a slow raw query, a count and a save without
 * awaiting between them. It expects all three to finish and the rename to be stored. The second
 * test expects a save that the unique index refused not to block the next save in the same scope.
 */
using CytaVex.Authorization;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Financing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore.Tests;

/// <summary>One screen's scope: its reloads and commands share one context.</summary>
public sealed class ScreenScopeTests : IClassFixture<TestDatabase>
{
    private readonly TestDatabase _db;

    public ScreenScopeTests(TestDatabase db) => _db = db;

    [Fact]
    public async Task A_reload_left_running_and_a_save_clicked_meanwhile_take_turns_on_the_screens_context()
    {
        await _db.StartAsync();
        // AppSession is set through the type, so the user id holds for every scope created after
        // it in this test.
        AppSession.UserId = 1;
        using var screen = _db.Services.CreateScope();
        var tags = screen.ServiceProvider.GetRequiredService<IRepository<Tag, Guid>>();
        var tag = await tags.GetAll().OrderBy(t => t.Name).FirstAsync();
        tag.Name += " (renommé)";

        // Not awaited one after the other, as "_ = LoadAsync()" and a click on Save are not: a
        // reload that takes a while on the database, a count, then the save.
        var database = screen.ServiceProvider.GetRequiredService<PlatformDbContext>().Database;
        // pg_sleep(0.5) keeps this query on the database for half a second, so the count and the
        // save are issued while it is still running. The column is named "Value" because
        // SqlQueryRaw<int> reads a column of that name.
        var reload = database.SqlQueryRaw<int>("SELECT 1 AS \"Value\" FROM pg_sleep(0.5)").ToListAsync();
        var count = tags.CountAsync();
        var save = screen.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        await Task.WhenAll(reload, count, save);

        Assert.Equal([1], reload.Result);
        // A new scope reads from the database and not from the screen's tracked entities, so this
        // check proves the rename was saved.
        using var later = _db.Services.CreateScope();
        Assert.True(await later.ServiceProvider.GetRequiredService<IRepository<Tag, Guid>>().GetAll().AnyAsync(t => t.Name == tag.Name));
    }

    [Fact]
    public async Task A_save_the_database_refused_leaves_nothing_behind_for_the_next_save()
    {
        await _db.StartAsync();
        AppSession.UserId = 1;
        using var screen = _db.Services.CreateScope();
        var banks = screen.ServiceProvider.GetRequiredService<IRepository<Bank, Guid>>();
        var unitOfWork = screen.ServiceProvider.GetRequiredService<IUnitOfWork>();
        await banks.InsertAsync(new Bank { Id = Guid.NewGuid(), Name = "Banque Extérieure" });
        await unitOfWork.SaveChangesAsync();

        // The same name again: the unique index refuses it.
        await banks.InsertAsync(new Bank { Id = Guid.NewGuid(), Name = "Banque Extérieure" });
        await Assert.ThrowsAsync<DbUpdateException>(() => unitOfWork.SaveChangesAsync());

        // This save can succeed only if the refused duplicate is no longer pending in the screen's
        // context.
        var kept = await banks.GetAll().SingleAsync(b => b.Name == "Banque Extérieure");
        kept.ShortName = "BEA";
        await unitOfWork.SaveChangesAsync();
        Assert.Equal("BEA", (await banks.GetAll().AsNoTracking().SingleAsync(b => b.Name == "Banque Extérieure")).ShortName);
    }
}
