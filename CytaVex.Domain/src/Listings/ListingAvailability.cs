namespace CytaVex.Listings;

//Pure availability arithmetic, kept free of the EF model so it stays trivial to unit-test.
//Dates are interpreted at day level with exclusive check-out, which makes a
//back-to-back booking (one check-out on the same day as the next check-in) a legitimate one.

public static class ListingAvailability
{
    /// <summary>
    /// A range that ends on checkIn or starts on checkOut does not count as taken, so back-to-back
    /// stays pass. An empty sequence means the window is free.
    /// </summary>
    public static bool IsFreeBetween(IEnumerable<OccupiedRange> taken, DateTime checkIn, DateTime checkOut)
    {
        return !taken.Any(range => ListingBooking.Overlaps(checkIn, checkOut, range.CheckIn, range.CheckOut));
    }

    /// <summary>
    /// Both bounds are optional and day-level: From is inclusive, To is exclusive. With neither
    /// set, every day is marketed.
    /// </summary>
    public static bool IsMarketed(DateTime day, DateTime? marketedFrom, DateTime? marketedTo)
    {
        var d = day.Date;
        if (marketedFrom.HasValue && d < marketedFrom.Value.Date)
        {
            return false;
        }

        if (marketedTo.HasValue && d >= marketedTo.Value.Date)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks in a fixed order: withdrawn wins over marketing dates, and both win over bookings.
    /// Only an occupied day carries an end date.
    /// </summary>
    public static NightlyAvailability At(DateTime day, bool withdrawn, DateTime? marketedFrom, DateTime? marketedTo, IEnumerable<OccupiedRange> taken)
    {
        if (withdrawn)
        {
            return new NightlyAvailability(NightlyAvailabilityState.Withdrawn, null);
        }

        var date = day.Date;
        if (!IsMarketed(date, marketedFrom, marketedTo))
        {
            return new NightlyAvailability(NightlyAvailabilityState.NotMarketed, null);
        }

        var covering = taken.Where(range => ListingBooking.CoversNight(range.CheckIn, range.CheckOut, date)).ToList();
        if (covering.Count == 0)
        {
            return new NightlyAvailability(NightlyAvailabilityState.Free, null);
        }

        // Starts from the latest check-out among the ranges covering the day, then follows chained
        // stays. Example: 3→6 and 6→9 covering the 4th yields 9, not 6.
        var bookingEnd = covering.Max(range => range.CheckOut.Date);
        bool extended;
        do
        {
            extended = false;
            foreach (var range in taken)
            {
                // Skips ranges that start after the current end or do not reach past it. A range
                // starting exactly on bookingEnd is still chained. The loop stops because
                // bookingEnd only grows.
                if (range.CheckIn.Date > bookingEnd || range.CheckOut.Date <= bookingEnd)
                {
                    continue;
                }

                bookingEnd = range.CheckOut.Date;
                extended = true;
            }
        }
        while (extended);

        return new NightlyAvailability(NightlyAvailabilityState.Occupied, bookingEnd);
    }
}
