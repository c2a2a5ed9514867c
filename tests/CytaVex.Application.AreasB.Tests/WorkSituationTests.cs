/*
 * Covers how a PurchaseOrder applies its retention percent and basis, and how
 * WorkSituationAppService.Compute values a situation from its cumulative percent against the order
 * lines. It also covers how SituationInvoiceLines splits situations into invoice lines by the
 * order's VAT rates. Compute fills in the situation passed to it, and each later call needs the
 * sum of the amounts already valued.
 */
using CytaVex.Purchases;

namespace CytaVex.Application.AreasB.Tests;

/// <summary>Work situations (Purchases): retention and the split of a situation per VAT rate.</summary>
public class WorkSituationTests
{
    [Fact]
    public void Retention_is_taken_on_the_chosen_basis()
    {
        var order = new PurchaseOrder { RetentionPercent = 5m, RetentionBasis = RetentionBasis.ExclTax };
        // The arguments are the amount including tax and its VAT. On the excl-tax basis, 5 % of
        // 1,190 − 190 = 1,000 gives 50; on the incl-tax basis, 5 % of 1,190 gives 59.5.
        Assert.Equal(50m, order.RetentionOn(1_190m, 190m));

        order.RetentionBasis = RetentionBasis.InclTax;
        Assert.Equal(59.5m, order.RetentionOn(1_190m, 190m));
    }

    [Fact]
    public void A_situation_bills_the_cumulative_progress_less_what_is_already_valued()
    {
        var order = new PurchaseOrder { RetentionPercent = 5m, RetentionBasis = RetentionBasis.ExclTax };
        order.Lines.Add(new PurchaseOrderLine { Quantity = 1, UnitPrice = 10_000m, VatRate = 19 });

        var first = new WorkSituation { CumulativePercent = 30m };
        // The order is worth 10,000, so 30 % gives 3,000 cumulative. Nothing is valued yet, so all
        // 3,000 is billed with 570 VAT at 19 % and 150 retention, for a net payable of 3,000 + 570
        // − 150 = 3,420.
        WorkSituationAppService.Compute(first, order, 0m);
        Assert.Equal(3_000m, first.CumulativeAmount);
        Assert.Equal(3_000m, first.Amount);
        Assert.Equal(570m, first.VatAmount);
        Assert.Equal(150m, first.Retention);
        Assert.Equal(3_420m, first.NetPayable);

        var second = new WorkSituation { CumulativePercent = 45m };
        // 45 % is 4,500 cumulative, less the 3,000 already billed, which leaves 1,500 with 75
        // retention.
        WorkSituationAppService.Compute(second, order, first.Amount);
        Assert.Equal(4_500m, second.CumulativeAmount);
        Assert.Equal(1_500m, second.Amount);
        Assert.Equal(75m, second.Retention);

        // A rectificative back to 40 % gives a negative delta with a negative retention.
        var rectificative = new WorkSituation { CumulativePercent = 40m, IsRectificative = true };
        // 40 % is 4,000 against 4,500 already valued, giving −500, VAT −95 and retention −25, for
        // a net of −500 − 95 + 25 = −570.
        WorkSituationAppService.Compute(rectificative, order, first.Amount + second.Amount);
        Assert.Equal(-500m, rectificative.Amount);
        Assert.Equal(-95m, rectificative.VatAmount);
        Assert.Equal(-25m, rectificative.Retention);
        Assert.Equal(-570m, rectificative.NetPayable);
    }

    [Fact]
    public void A_situation_is_split_by_the_order_rates_and_the_slices_add_back_to_the_amount()
    {
        var situation = (Id: Guid.NewGuid(), Index: 2, Date: new DateTime(2025, 5, 1), AmountInclTax: 1_000m, Percent: 40m);
        // Weights are summed per rate, 7 → 600 and 19 → 300 + 100 = 400, and the negative 9 %
        // weight is dropped. The 1,000 is shared 600/400, and the unit prices excl tax are 600 /
        // 1.07 ≈ 560.75 and 400 / 1.19 ≈ 336.13. Each line takes the situation's index 2 as its
        // number.
        var lines = SituationInvoiceLines.Build([situation], [(7, 600m), (19, 300m), (19, 100m), (9, -50m)]);

        Assert.Equal(new[] { 7, 19 }, lines.Select(line => line.VatRate));
        Assert.Equal(600m, lines[0].AmountInclTax);
        Assert.Equal(400m, lines[1].AmountInclTax);
        Assert.Equal(1_000m, lines.Sum(line => line.AmountInclTax));
        Assert.Equal(560.75m, lines[0].UnitPriceExclTax);
        Assert.Equal(336.13m, lines[1].UnitPriceExclTax);
        Assert.All(lines, line => Assert.Equal(2, line.Number));
    }

    [Fact]
    public void An_order_without_rates_posts_at_19_and_empty_situations_give_no_line()
    {
        // With no rates, the 119 situation posts entirely at 19 %, which gives 119 / 1.19 = 100
        // excl tax. The situation of −20 produces no line.
        var lines = SituationInvoiceLines.Build(
            [(Guid.NewGuid(), 1, DateTime.Today, 119m, 10m), (Guid.NewGuid(), 2, DateTime.Today, -20m, 5m)],
            []);

        var line = Assert.Single(lines);
        Assert.Equal(19, line.VatRate);
        Assert.Equal(100m, line.UnitPriceExclTax);
    }

    [Fact]
    public void The_last_slice_takes_the_rounding_rest()
    {
        // 100 × 1/3 rounds to 33.33, and the last slice is what remains, 100 − 33.33 = 66.67,
        // rather than its own rounded share.
        var slices = SituationInvoiceLines.Split(100m, [(9, 1m / 3m), (19, 2m / 3m)]);

        Assert.Equal(33.33m, slices[0].AmountInclTax);
        Assert.Equal(66.67m, slices[1].AmountInclTax);
        Assert.Equal(100m, slices.Sum(slice => slice.AmountInclTax));
    }
}
