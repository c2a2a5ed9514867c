/*
 * Checks how CashierPostingService splits a settled amount into stamp duty, VAT and the net before
 * tax.
 */
using CytaVex.Cashiers;

namespace CytaVex.Application.AreasB.Tests;

/// <summary>Cash movements (Cashiers): the stamp duty and VAT taken out of a settled amount.</summary>
public class CashierPostingTests
{
    [Fact]
    public void Split_takes_stamp_duty_first_then_backs_vat_out_of_the_rest()
    {
        // 121 minus 1 of duty leaves 120. VAT at 20 % is backed out as 120 × 20 / 120 = 20, which
        // leaves 100 net.
        var (duty, vat, ht) = CashierPostingService.Split(121m, 1m, 20);

        Assert.Equal(1m, duty);
        Assert.Equal(20m, vat);
        Assert.Equal(100m, ht);
    }

    [Fact]
    public void A_negative_duty_counts_as_none_and_no_rate_means_no_vat()
    {
        var (duty, vat, ht) = CashierPostingService.Split(500m, -3m, 0);

        Assert.Equal(0m, duty);
        Assert.Equal(0m, vat);
        Assert.Equal(500m, ht);
        // VatOn gives 0 for a negative base.
        Assert.Equal(0m, CashierPostingService.VatOn(-10m, 19));
    }
}
