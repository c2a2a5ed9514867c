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
        await vat.PostSaleAsync(new DateTime(2025, 3, 10), 1_000m, 19, Code("70"), Code("41"), "Vente lot A", "V-1");
        await vat.PostPurchaseAsync(new DateTime(2025, 3, 12), 500m, 19, Code("60"), Code("40"), "Achat ciment", "A-1");
        await vat.PostSaleAsync(new DateTime(2025, 4, 2), 200m, 9, Code("70"), Code("41"), "Vente avril", "V-2");

        var march = await vat.GetDeclarationAsync(2025, 3);
        Assert.Equal(190m, march.Collected);
        Assert.Equal(95m, march.Deductible);
        Assert.Equal(95m, march.Payable);

        var year = await vat.GetYearAsync(2025);
        Assert.Equal(18m, year.Single(month => month.Month == 4).Collected);
        await Assert.ThrowsAsync<CytaVex.Domain.AppException>(() => vat.GetDeclarationAsync(2025, 13));
    }
}
