/*
 * Exercises three VAT helpers: the rounded tax on a net amount, the figures a G50DeclarationDto
 * derives from its totals, and VatOverlap.Match, which flags invoices that may duplicate a new
 * one. The G50 totals are set directly rather than summed from the lines, which lets the test show
 * a gap between them.
 */
using CytaVex.Accounting;

namespace CytaVex.Application.AreasB.Tests;

/// <summary>VAT declaration figures (Accounting): tax on a net amount, the G50 balance, duplicate hints.</summary>
public class VatTests
{
    [Fact]
    public void Tax_is_rounded_half_away_from_zero_to_the_centime()
    {
        // 10.25 at 10 % is 1.025, and the midpoint goes up to 1.03. A zero rate yields zero.
        Assert.Equal(1.03m, IVatAppService.VatOn(10.25m, 10));
        Assert.Equal(190m, IVatAppService.VatOn(1_000m, 19));
        Assert.Equal(0m, IVatAppService.VatOn(1_000m, 0));
    }

    [Fact]
    public void G50_payable_nets_deductible_and_carried_credit_and_flags_a_credit()
    {
        var g50 = new G50DeclarationDto
        {
            Year = 2025, Month = 3,
            Collected = { new G50LineDto { Rate = 19, TurnoverExclTax = 2_000m, Tax = 380m }, new G50LineDto { Rate = 9, TurnoverExclTax = 1_000m, Tax = 90m } },
            TotalCollected = 500m,
            Deductible = 300m,
            PreviousCredit = 250m,
        };

        // Period is the month padded to two digits, a slash and the year. Payable is collected
        // less deductible less the carried credit, 500 − 300 − 250 = −50, so IsCredit is true.
        Assert.Equal("03/2025", g50.Period);
        Assert.Equal(-50m, g50.Payable);
        Assert.True(g50.IsCredit);
        // The collected lines add to 380 + 90 = 470 against a total of 500, leaving 30
        // unallocated. The declaration still counts as ready to file.
        Assert.Equal(30m, g50.UnallocatedCollected);
        Assert.True(g50.HasUnallocatedCollected);
        Assert.True(g50.IsReadyToFile);
    }

    [Fact]
    public void Overlap_keeps_the_strongest_reason_within_the_same_month_and_direction()
    {
        var date = new DateTime(2025, 3, 10);
        var invoices = new List<VatInvoiceInput>
        {
            new(Guid.NewGuid(), "F-1", new DateTime(2025, 3, 2), true, true, "ref-42", 500m, 95m),
            new(Guid.NewGuid(), "F-2", new DateTime(2025, 3, 20), true, true, "other", 999m, 190m),
            new(Guid.NewGuid(), "F-3", new DateTime(2025, 3, 21), true, true, null, 1_000m, 1m),
            new(Guid.NewGuid(), "F-4", new DateTime(2025, 4, 1), true, true, "ref-42", 1_000m, 190m),
            new(Guid.NewGuid(), "F-5", new DateTime(2025, 3, 5), false, true, "ref-42", 1_000m, 190m),
            new(Guid.NewGuid(), "F-6", new DateTime(2025, 3, 6), true, false, "REF-42", 1_000m, 190m),
        };

        // The reference is compared after trimming and ignoring case, so " REF-42 " matches
        // "ref-42". F-1 matches by reference despite its other amounts, F-2 by its VAT of 190 and
        // F-3 by its net of 1,000. F-4 falls in April, and F-5 and F-6 each carry a false flag, so
        // all three are left out.
        var hits = VatOverlap.Match(date, 1_000m, 190m, true, " REF-42 ", invoices);

        Assert.Equal(new[] { "F-1", "F-2", "F-3" }, hits.Select(hit => hit.Number).OrderBy(n => n));
        Assert.Equal(VatOverlapReason.SameReference, hits.Single(hit => hit.Number == "F-1").Reason);
        Assert.Equal(VatOverlapReason.SameVatAmount, hits.Single(hit => hit.Number == "F-2").Reason);
        Assert.Equal(VatOverlapReason.SameNetAmount, hits.Single(hit => hit.Number == "F-3").Reason);
    }
}
