/*
 * Checks that INumberSequenceService gives numbers as prefix, year and a four-digit count, and
 * that the count carries on across separate scopes and saves. Each pass takes one number in a
 * fresh scope and saves it, so the next count has to come from what was stored.
 */
using CytaVex.Infrastructure;
using CytaVex.Domain;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore.Tests;

public sealed class NumberSequenceTests : IClassFixture<TestDatabase>
{
    private readonly TestDatabase _db;

    public NumberSequenceTests(TestDatabase db) => _db = db;

    [Fact]
    public async Task Numbers_follow_each_other_across_saves_and_restart_with_each_year()
    {
        await _db.StartAsync();
        var taken = new List<string>();
        foreach (var year in new[] { 2026, 2026, 2026, 2027 })
        {
            // One command per scope, saved as the services do after taking a number.
            using var scope = _db.Services.CreateScope();
            taken.Add(await scope.ServiceProvider.GetRequiredService<INumberSequenceService>().NextAsync("BC", year));
            await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        }

        // Three takes for 2026 give 0001 to 0003, and the first take for 2027 starts again at 0001
        // instead of going on to 0004.
        Assert.Equal(new[] { "BC-2026-0001", "BC-2026-0002", "BC-2026-0003", "BC-2027-0001" }, taken);
    }
}
