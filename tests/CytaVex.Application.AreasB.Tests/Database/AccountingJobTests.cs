/*
 * Seeds the default chart of accounts in a scope of the class's fixture database and posts sales,
 * purchases or invoices through the VAT and invoice services. It then checks the monthly figures
 * they yield: collected minus deductible VAT, a credit carried from month to month on the G50, and
 * which invoices the G50 counts. Each test posts in its own months.
 */
using CytaVex.Accounting;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Application.AreasB.Tests.Database;

/// <summary>VAT declaration figures from the journal, through the real services (Accounting).</summary>
public class AccountingJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task The_declaration_nets_collected_against_deductible_VAT_of_the_month()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var accounts = provider.GetRequiredService<IAccountAppService>();
        await accounts.SeedDefaultChartAsync();
        var chart = await accounts.GetChartAsync();
        Guid Code(string code) => chart.First(account => account.Code == code).Id;

        var vat = provider.GetRequiredService<IVatAppService>();
        // A sale of 1,000 at 19 per cent collects 190 in March, and the purchase deducts 500 × 19%
        // = 95, so March owes 190 − 95 = 95; the April sale stays out of March.
        await vat.PostSaleAsync(new DateTime(2025, 3, 10), 1_000m, 19, Code("70"), Code("41"), "Vente lot A", "V-1");
        await vat.PostPurchaseAsync(new DateTime(2025, 3, 12), 500m, 19, Code("60"), Code("40"), "Achat ciment", "A-1");
        await vat.PostSaleAsync(new DateTime(2025, 4, 2), 200m, 9, Code("70"), Code("41"), "Vente avril", "V-2");

        var march = await vat.GetDeclarationAsync(2025, 3);
        Assert.Equal(190m, march.Collected);
        Assert.Equal(95m, march.Deductible);
        Assert.Equal(95m, march.Payable);

        var year = await vat.GetYearAsync(2025);
        // A sale of 200 at 9 per cent gives the 18 collected in April, and month 13 is refused
        // with an AppException.
        Assert.Equal(18m, year.Single(month => month.Month == 4).Collected);
        await Assert.ThrowsAsync<CytaVex.Domain.AppException>(() => vat.GetDeclarationAsync(2025, 13));
    }

    [Fact]
    public async Task The_G50_carries_what_is_left_of_a_credit_after_a_month_that_used_part_of_it()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var accounts = provider.GetRequiredService<IAccountAppService>();
        await accounts.SeedDefaultChartAsync();
        var chart = await accounts.GetChartAsync();
        Guid Code(string code) => chart.First(account => account.Code == code).Id;

        var vat = provider.GetRequiredService<IVatAppService>();
        // January has only the purchase, so 190 is deductible and nothing is collected, leaving a
        // credit of 190 for February.
        await vat.PostPurchaseAsync(new DateTime(2019, 1, 10), 1_000m, 19, Code("60"), Code("40"), "Achat acier", "A-19");
        await vat.PostSaleAsync(new DateTime(2019, 2, 10), 500m, 19, Code("70"), Code("41"), "Vente lot B", "V-19");

        var february = await vat.GetG50Async(2019, 2);
        Assert.Equal(190m, february.PreviousCredit);
        // February collects 500 × 19% = 95 against that credit, giving 95 − 190 = −95; the 95
        // still owed back becomes March's previous credit.
        Assert.Equal(-95m, february.Payable);
        var march = await vat.GetG50Async(2019, 3);
        Assert.Equal(95m, march.PreviousCredit);
    }

    [Fact]
    public async Task The_G50_declares_issued_sales_a_credited_one_with_its_credit_note_and_no_draft()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        await provider.GetRequiredService<IAccountAppService>().SeedDefaultChartAsync();
        var invoices = provider.GetRequiredService<IInvoiceAppService>();
        Task<InvoiceDto> Draft(decimal price) => invoices.SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Sale, Date = DateTime.Today,
            Lines = [new InvoiceLineDto { Description = "Acompte", Quantity = 1, UnitPrice = price, VatRate = 19 }]
        });
        // The 1,000 invoice is issued and counted, the 500 one is issued and then credited so its
        // credit note takes it back out, and the 300 draft is never issued. This gives 1,000 + 500
        // − 500 = 1,000, with Single also requiring exactly one 19 per cent line.
        await invoices.IssueAsync((await Draft(1_000m)).Id);
        await invoices.CreditAsync((await invoices.IssueAsync((await Draft(500m)).Id)).Id);
        await Draft(300m);

        var g50 = await provider.GetRequiredService<IVatAppService>().GetG50Async(DateTime.Today.Year, DateTime.Today.Month);
        Assert.Equal(1_000m, g50.Collected.Single(line => line.Rate == 19).TurnoverExclTax);
    }
}
