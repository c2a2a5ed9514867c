namespace CytaVex.Listings;

//Pure pricing arithmetic, kept free of the EF model so it stays trivial to unit-test.
//The arithmetic iterates over nights rather than seasons: a stay can cross several seasons,
//and testing the season on each night is both simpler and correct across any boundary.

public static class ListingRatePlan
{
    public static List<QuotedNight> Quote(DateTime checkIn, DateTime checkOut, IEnumerable<ListingRateSeason> seasons, decimal defaultRate)
    {
        var all = seasons.ToList();
        var nights = new List<QuotedNight>();
        // Gives one entry per night, so checkOut on or before checkIn returns an empty list and a
        // zero total.
        for (var night = checkIn.Date; night < checkOut.Date; night = night.AddDays(1))
        {
            // When seasons overlap, the first match in the given order wins, so the caller's
            // ordering decides the rate.
            var applied = all.FirstOrDefault(candidate => candidate.Covers(night));
            // Nights outside every season take defaultRate with an empty season name.
            nights.Add(new QuotedNight(night, applied?.NightlyRate ?? defaultRate, applied?.Name ?? string.Empty));
        }

        return nights;
    }

    public static decimal Total(DateTime checkIn, DateTime checkOut, IEnumerable<ListingRateSeason> seasons, decimal defaultRate) =>
        Quote(checkIn, checkOut, seasons, defaultRate).Sum(night => night.Rate);

    /// <summary>
    /// Looks only at the season containing the arrival night, not later seasons the stay crosses.
    /// </summary>
    public static int? MinimumNightsFor(DateTime checkIn, IEnumerable<ListingRateSeason> seasons) =>
        seasons.FirstOrDefault(season => season.Covers(checkIn.Date))?.MinimumNights;
}
