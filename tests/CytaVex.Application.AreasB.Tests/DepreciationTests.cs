/*
 * Checks the straight-line schedule that Depreciation.Compute builds, and the per-date and
 * per-year charges that DotationUntil, CumulatedThrough and DotationFor read from the same rule.
 * The acquisition month counts in full, and the yearly charge is cost divided by duration. The
 * final row absorbs any rounding, so the rows sum to the cost.
 */
using CytaVex.Accounting;

namespace CytaVex.Application.AreasB.Tests;

/// <summary>Straight-line depreciation, prorated from the acquisition month (Accounting).</summary>
public class DepreciationTests
{
    [Fact]
    public void First_year_is_prorated_and_the_last_takes_the_rest()
    {
        // Cost 1,000 over 3 years gives 333.33 a year. Bought in October, 2024 carries October to
        // December, 3/12 of that, which is 83.33, and the schedule runs into a fourth calendar
        // year.
        var schedule = Depreciation.Compute(1_000m, 3, new DateTime(2024, 10, 5));

        Assert.Equal(new[] { 2024, 2025, 2026, 2027 }, schedule.Select(row => row.Year));
        Assert.Equal(83.33m, schedule[0].Dotation);
        Assert.Equal(333.33m, schedule[1].Dotation);
        Assert.Equal(1_000m, schedule[^1].CumulativeEnd);
        Assert.Equal(0m, schedule[^1].NetBookValue);
        Assert.Equal(1_000m, schedule.Sum(row => row.Dotation));
    }

    [Fact]
    public void An_asset_bought_in_January_is_depreciated_over_its_duration_exactly()
    {
        // January counts as a whole month, so 2024 is a full year and three rows suffice. The last
        // row, 333.34, takes the cent that the first two leave.
        var schedule = Depreciation.Compute(1_000m, 3, new DateTime(2024, 1, 15));

        Assert.Equal(new[] { 2024, 2025, 2026 }, schedule.Select(row => row.Year));
        Assert.Equal(333.34m, schedule[^1].Dotation);
        Assert.Equal(0m, schedule[^1].NetBookValue);
    }

    [Fact]
    public void Disposal_year_charge_stops_at_the_disposal_month()
    {
        var acquired = new DateTime(2024, 1, 10);

        // 1,200 over 3 years is 400 a year, or 33.33 a month. A disposal on 31 March counts
        // January to March, which gives 100. Acquired in January, 2024 alone reaches 400.
        Assert.Equal(100m, Depreciation.DotationUntil(1_200m, 3, acquired, new DateTime(2025, 3, 31)));
        Assert.Equal(400m, Depreciation.CumulatedThrough(1_200m, 3, acquired, 2024));
        // A date before acquisition gives 0, as does a year after the schedule has ended.
        Assert.Equal(0m, Depreciation.DotationUntil(1_200m, 3, acquired, new DateTime(2023, 12, 31)));
        Assert.Equal(0m, Depreciation.DotationFor(1_200m, 3, acquired, 2030));
    }

    [Fact]
    public void A_non_positive_cost_or_duration_is_refused()
    {
        Assert.Throws<ArgumentException>(() => Depreciation.Compute(0m, 3, DateTime.Today));
        Assert.Throws<ArgumentException>(() => Depreciation.Compute(100m, 0, DateTime.Today));
    }
}
