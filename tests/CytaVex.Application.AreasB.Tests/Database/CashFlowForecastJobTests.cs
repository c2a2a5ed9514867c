/*
 * Builds the cash-flow forecast from real data. The first test seeds the chart, records a cash
 * receipt, creates a supplier with an ad hoc due and an active loan, and reads the loan's schedule
 * so the expected outflows come from the same instalments. It then checks the weekly buckets, the
 * running balance and the alert buckets. The second test checks the monthly facts that the
 * forecast's narrative reads.
 */
using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Domain;
using CytaVex.Suppliers;
using CytaVex.Purchases;
using CytaVex.Treasury;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Application.AreasB.Tests.Database;

/// <summary>
/// The cash-flow forecast through the real services (Treasury): the opening balance from the
/// cash desk, supplier dues and loan instalments placed in their weeks, the running balance and
/// the first week under the alert threshold.
/// </summary>
public class CashFlowForecastJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task Thirteen_weekly_buckets_roll_the_balance_from_the_cash_position()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        await provider.GetRequiredService<IAccountAppService>().SeedDefaultChartAsync();
        var today = DateTime.Today;

        // A cash-in of 20 000 three days ago forms the opening balance.
        await provider.GetRequiredService<ICashierAppService>().CreateAsync(new CreateCashierDto
        {
            CashierType = CashierType.Cash, TransactionType = TransactionType.CashIn, Date = today.AddDays(-3), Amount = 20_000m,
        });
        // The supplier is inserted through the repository and saved before the due refers to its
        // id.
        var supplier = new Supplier { Id = Guid.NewGuid(), CompanyId = CytaVex.Authorization.AppSession.State.CompanyId, CompanyName = "Acier Plus" };
        await provider.GetRequiredService<IRepository<Supplier, Guid>>().InsertAsync(supplier);
        await provider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        await provider.GetRequiredService<ISupplierDueAppService>().CreateAdHocAsync(new CreateAdHocDueDto
        {
            SupplierId = supplier.Id, Label = "Acompte ferraillage", Amount = 5_000m, DueDate = today.AddDays(14),
        });
        // A loan of 12 000 at 12 % over 12 months, started 10 days ago.
        var loan = await provider.GetRequiredService<ILoanService>().SaveAsync(new LoanDto
        {
            Label = "Crédit promoteur", BankName = "BNA", Principal = 12_000m, AnnualRatePercent = 12m, DurationMonths = 12,
            StartDate = today.AddDays(-10), Status = LoanStatus.Active,
        });
        // The expected loan outflows are taken from this schedule rather than written out, so the
        // test does not depend on how instalments are computed.
        var instalments = (await provider.GetRequiredService<ILoanService>().GetScheduleAsync(loan.Id)).ToList();

        var forecast = await provider.GetRequiredService<ICashFlowForecastAppService>().BuildAsync(new CashFlowForecastRequestDto
        {
            Horizon = ForecastHorizon.ThirteenWeeks, LowBalanceThreshold = 14_000m,
        });

        Assert.Equal(20_000m, forecast.OpeningBalance);
        Assert.Equal(13, forecast.Buckets.Count);
        Assert.Equal(DayOfWeek.Monday, forecast.Buckets[0].Start.DayOfWeek);
        // Buckets start on a Monday, and the first one contains today.
        Assert.True(forecast.Buckets[0].Start <= today && today <= forecast.Buckets[0].End);
        var horizonEnd = forecast.Buckets[^1].End;
        // Sums every instalment dated up to the end of the last bucket.
        var loanOut = instalments.Where(i => i.Date <= horizonEnd).Sum(i => i.Total);
        Assert.Equal(5_000m + loanOut, forecast.TotalOutflows);
        // The only money in is the opening balance, so the last close is 20 000 − 5 000 − the loan
        // instalments.
        Assert.Equal(20_000m - 5_000m - loanOut, forecast.Buckets[^1].ClosingBalance);

        var dueWeek = forecast.Buckets.Single(b => b.Lines.Any(l => l.Source == CashFlowSource.SupplierDue));
        // The due 14 days out falls in the bucket whose week contains that date.
        Assert.True(dueWeek.Start <= today.AddDays(14) && today.AddDays(14) <= dueWeek.End);
        // The balance never goes below zero, so there is no negative bucket.
        Assert.Null(forecast.FirstNegativeBucket);
        var firstLow = forecast.Buckets.First(b => b.ClosingBalance < 14_000m);
        // Assert.Same checks that the reported bucket is the same object as the first bucket
        // closing under 14 000, not just an equal one.
        Assert.Same(firstLow, forecast.FirstBelowThresholdBucket);
    }

    // The month's facts, which the forecast's narrative reads: a movement of the last day's
    // afternoon counts in that month.
    [Fact]
    public async Task The_months_facts_count_the_cash_movements_of_its_last_afternoon()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var cashier = provider.GetRequiredService<ICashierAppService>();
        // A time of day on the last day of March, so both movements must be counted in March.
        var lastAfternoon = new DateTime(2024, 3, 31, 15, 30, 0);
        await cashier.CreateAsync(new CreateCashierDto { CashierType = CashierType.Cash, TransactionType = TransactionType.Income, Date = lastAfternoon, Amount = 700m });
        // The same 700 as income and as expense, so each key is checked on its own.
        await cashier.CreateAsync(new CreateCashierDto { CashierType = CashierType.Cash, TransactionType = TransactionType.Expense, Date = lastAfternoon, Amount = 700m });

        var facts = (await provider.GetRequiredService<ITreasuryMonthlyFactsService>().FactsAsync(2024, 3)).Facts;

        // Income is summed under "Collected" and expense under "Disbursed".
        Assert.Equal(700m, facts.Single(f => f.Key == "Collected").Amount);
        Assert.Equal(700m, facts.Single(f => f.Key == "Disbursed").Amount);
    }
}
