/*
 * Checks that calls written to IAiUsageLog come back from IAiUsageAppService grouped by purpose.
 * Each group carries the counts of calls, failures and tokens, and the decision taken on each
 * call.
 */
using CytaVex.Ai;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Application.AreasB.Tests.Database;

/// <summary>The AI client's usage journal as the settings' usage view reads it back.</summary>
public class AiUsageJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task Recorded_calls_and_their_decisions_are_grouped_by_purpose()
    {
        using var scope = database.Services.CreateScope();
        var journal = scope.ServiceProvider.GetRequiredService<IAiUsageLog>();
        // Record returns the entry's id, which SetDecision uses later.
        var accepted = journal.Record(new AiUsageEntry { Purpose = "InvoiceReading", InputTokens = 100, OutputTokens = 20, Succeeded = true, UserId = 1 });
        var modified = journal.Record(new AiUsageEntry { Purpose = "InvoiceReading", InputTokens = 30, Succeeded = true, UserId = 1 });
        journal.Record(new AiUsageEntry { Purpose = "InvoiceReading", InputTokens = 20, Succeeded = false, UserId = 1 });
        journal.SetDecision(accepted, AiDecision.Confirmed);
        journal.SetDecision(modified, AiDecision.Modified);
        // A decision on an id that was never recorded changes nothing, so Refused stays 0.
        journal.SetDecision(Guid.NewGuid(), AiDecision.Refused);

        var row = (await scope.ServiceProvider.GetRequiredService<IAiUsageAppService>().ByPurposeAsync())
            .Single(r => r.Purpose == "InvoiceReading");
        // Three calls, one of which failed. Input tokens are 100 + 30 + 20 = 150, and output
        // tokens are only the 20 of the first call.
        Assert.Equal((3, 1, 150, 20), (row.Calls, row.Failures, row.InputTokens, row.OutputTokens));
        // Confirmed counts as accepted. The failed call never got a decision, so it stays pending.
        Assert.Equal((1, 0, 1, 1), (row.Accepted, row.Refused, row.Modified, row.Pending));
    }
}
