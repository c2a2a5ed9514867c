/*
 * Two scopes read the same tag. The second renames it and saves, then the first renames its older
 * copy and saves. That last save must be refused with AppException. Asserting that RowVersion is
 * filled on read shows that the entity carries a version to compare.
 */
using CytaVex.Authorization;
using CytaVex.Clients;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore.Tests;

public sealed class StaleEditTests : IClassFixture<TestDatabase>
{
    private readonly TestDatabase _db;

    public StaleEditTests(TestDatabase db) => _db = db;

    [Fact]
    public async Task A_save_over_a_row_changed_since_it_was_read_is_refused()
    {
        await _db.StartAsync();
        AppSession.UserId = 1;
        using var first = _db.Services.CreateScope();
        using var second = _db.Services.CreateScope();
        var firstTags = first.ServiceProvider.GetRequiredService<IRepository<Tag, Guid>>();
        var secondTags = second.ServiceProvider.GetRequiredService<IRepository<Tag, Guid>>();
        // The id is read first so that both scopes then load exactly the same row.
        var id = await firstTags.GetAll().OrderBy(t => t.Name).Select(t => t.Id).FirstAsync();
        var mine = await firstTags.GetAll().SingleAsync(t => t.Id == id);
        var theirs = await secondTags.GetAll().SingleAsync(t => t.Id == id);
        Assert.NotNull(mine.RowVersion);

        theirs.Name += " (autre poste)";
        await second.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        mine.Name += " (ce poste)";

        await Assert.ThrowsAsync<AppException>(() => first.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync());
    }
}
