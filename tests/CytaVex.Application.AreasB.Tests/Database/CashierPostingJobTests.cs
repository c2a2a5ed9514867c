/*
 * Checks that cash movements created through ICashierAppService are booked in the journal. The
 * first test finds a receipt's entry by the "CASH:" reference built from the movement id, checks
 * each line by account code, then deletes the movement and expects the entry to be marked
 * reversed. The second test locks the accounting period, and the finally block lifts the lock so
 * later tests on the shared database can post.
 */
using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Company;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Application.AreasB.Tests.Database;

/// <summary>
/// Booking of cash movements, through the real services (Cashiers → journal): a receipt posts
/// cash against sales with its VAT and stamp duty split out, removing the movement reverses it.
/// </summary>
public class CashierPostingJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task A_cash_receipt_is_booked_and_its_removal_reverses_the_entry()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var accounts = provider.GetRequiredService<IAccountAppService>();
        await accounts.SeedDefaultChartAsync();
        var chart = await accounts.GetChartAsync();
        // Maps a line's account id back to its chart code so the lines can be keyed by code.
        string CodeOf(Guid id) => chart.First(account => account.Id == id).Code;

        var cashiers = provider.GetRequiredService<ICashierAppService>();
        // The same figures as the Split unit test: 121 received, with 1 of stamp duty and 20 %
        // VAT.
        var receipt = await cashiers.CreateAsync(new CreateCashierDto
        {
            CashierType = CashierType.Cash, TransactionType = TransactionType.Income, Date = new DateTime(2025, 5, 2),
            Amount = 121m, StampDuty = 1m, VatRate = 20, Reference = "RC-1",
        });

        var journal = provider.GetRequiredService<IJournalAppService>();
        var entry = Assert.Single(await journal.GetEntriesByReferenceAsync("CASH:" + receipt.Id));
        Assert.Equal(JournalCode.Cash, entry.JournalCode);
        // ToDictionary throws on a repeated code, so this also asserts one line per account.
        var lines = entry.Lines.ToDictionary(line => CodeOf(line.AccountId));
        // The 121 debited to cash equals the credits of 100 + 20 + 1.
        Assert.Equal(121m, lines["53"].Debit);
        Assert.Equal(100m, lines["70"].Credit);
        Assert.Equal(20m, lines["4457"].Credit);
        Assert.Equal(1m, lines["447"].Credit);

        // No movement is left waiting to be posted once the create returns.
        Assert.Empty(await provider.GetRequiredService<ICashierPostingService>().GetUnpostedIdsAsync());

        await cashiers.DeleteAsync(receipt.Id);
        // Deleting the movement keeps the entry readable and marks it reversed.
        var original = await journal.GetEntryAsync(entry.Id);
        Assert.True(original.IsReversed);
    }

    [Fact]
    public async Task A_movement_of_a_locked_period_is_not_moved_out_of_it_by_an_edit()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var cashiers = provider.GetRequiredService<ICashierAppService>();
        var receipt = await cashiers.CreateAsync(new CreateCashierDto
        {
            CashierType = CashierType.Cash, TransactionType = TransactionType.Income, Date = new DateTime(2024, 3, 4), Amount = 80m,
        });
        var companies = provider.GetRequiredService<ICompanyService>();
        // Locks the period up to 31 March 2024, which covers the receipt dated 4 March.
        await companies.SetAccountingLockedUntilAsync(new DateTime(2024, 3, 31));
        try
        {
            // Moving the date to 2 April, outside the lock, is still refused with
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => cashiers.UpdateAsync(new EditCashierDto
            {
                Id = receipt.Id, CashierType = CashierType.Cash, TransactionType = TransactionType.Income, Date = new DateTime(2024, 4, 2), Amount = 80m,
            }));
        }
        finally
        {
            await companies.SetAccountingLockedUntilAsync(null);
        }
    }
}
