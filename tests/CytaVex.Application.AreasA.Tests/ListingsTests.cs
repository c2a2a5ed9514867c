/*
 * Pure tests of ListingRatePlan and ListingAvailability with fixed dates and no database. One test
 * prices a stay that crosses a season boundary. The other checks how back-to-back stays chain and
 * which state a night takes.
 */
using CytaVex.Listings;

namespace CytaVex.Application.AreasA.Tests;

/// <summary>Short-stay pricing and availability of listings.</summary>
public class ListingsTests
{
    private static readonly ListingRateSeason Summer = new()
    {
        Name = "Été", From = new DateTime(2026, 7, 1), To = new DateTime(2026, 9, 1), NightlyRate = 150m, MinimumNights = 3,
    };

    [Fact]
    public void A_stay_across_a_season_boundary_is_priced_night_by_night()
    {
        // The end date is exclusive, giving three nights: two at the base 100 before the season
        // and one at 150 inside it, 350 in total.
        var nights = ListingRatePlan.Quote(new DateTime(2026, 6, 29), new DateTime(2026, 7, 2), [Summer], 100m);

        Assert.Equal([100m, 100m, 150m], nights.Select(n => n.Rate));
        Assert.Equal(350m, ListingRatePlan.Total(new DateTime(2026, 6, 29), new DateTime(2026, 7, 2), [Summer], 100m));
        // MinimumNightsFor returns the season's minimum inside the season and null outside any
        // season.
        Assert.Equal(3, ListingRatePlan.MinimumNightsFor(new DateTime(2026, 7, 5), [Summer]));
        Assert.Null(ListingRatePlan.MinimumNightsFor(new DateTime(2026, 6, 5), [Summer]));
    }

    [Fact]
    public void Back_to_back_stays_do_not_overlap_and_chain_into_one_occupation()
    {
        var taken = new[]
        {
            new OccupiedRange(new DateTime(2026, 5, 3), new DateTime(2026, 5, 6)),
            new OccupiedRange(new DateTime(2026, 5, 6), new DateTime(2026, 5, 9)),
        };

        // Ranges are half-open: a stay starting on the day the last one ends is free, while one
        // starting inside it is not.
        Assert.True(ListingAvailability.IsFreeBetween(taken, new DateTime(2026, 5, 9), new DateTime(2026, 5, 12)));
        Assert.False(ListingAvailability.IsFreeBetween(taken, new DateTime(2026, 5, 8), new DateTime(2026, 5, 10)));

        var night = ListingAvailability.At(new DateTime(2026, 5, 4), false, null, null, taken);
        Assert.Equal(NightlyAvailabilityState.Occupied, night.State);
        // The two ranges chain, so FreeFrom is the end of the second range rather than the first.
        Assert.Equal(new DateTime(2026, 5, 9), night.FreeFrom);
        // The withdrawn flag takes precedence over occupied.
        Assert.Equal(NightlyAvailabilityState.Withdrawn, ListingAvailability.At(new DateTime(2026, 5, 4), true, null, null, taken).State);
        // A night after the date passed as the fourth argument is NotMarketed.
        Assert.Equal(NightlyAvailabilityState.NotMarketed,
            ListingAvailability.At(new DateTime(2026, 5, 20), false, null, new DateTime(2026, 5, 15), taken).State);
    }
}
