namespace CytaVex.Projects;

/// <summary>
/// Sales velocity and sell-out projection. A pure computation over facts the
/// callers already load (unit statuses plus reserved/sold dates).
/// </summary>
public static class SalesVelocity
{
    /// <summary>
    /// Rates are computed over at most this many months, so the pace reflects
    /// recent sales rather than the project's whole history.
    /// </summary>
    public const int WindowMonthsMax = 6;

    public static SalesVelocityDto Compute(
        DateTime today,
        IReadOnlyList<UnitSaleDates> units,
        int unitsTotal,
        int unitsAvailable,
        int unitsBooked,
        int unitsSold)
    {
        var dto = new SalesVelocityDto
        {
            UnitsTotal = unitsTotal,
            UnitsAvailable = unitsAvailable,
            UnitsBooked = unitsBooked,
            UnitsSold = unitsSold
        };

        // Only units with a recorded sale date carry the pace.
        var datedSales = units.Where(u => u.SoldAt.HasValue)
            .Select(u => u.SoldAt!.Value.Date)
            .OrderBy(d => d)
            .ToList();

        dto.DatedSales = datedSales.Count;

        if (datedSales.Count > 0)
        {
            dto.FirstSaleDate = datedSales[0];
            dto.LastSaleDate = datedSales[^1];

            // The rate is sales per month over the project's own life, capped at
            // the last WindowMonthsMax months.
            var windowStart = today.Date.AddMonths(-WindowMonthsMax);
            // The window starts at the first dated sale when that falls within the last six
            // months, so a young project is not diluted by months before it began selling.
            var since = datedSales[0] > windowStart ? datedSales[0] : windowStart;
            // Months use 30.4 days each and never drop below one, so a sale made this week gives 1
            // sale per month, not an inflated rate; 91 days gives 91 / 30.4 ≈ 2.99 months.
            var months = Math.Max(1m, (decimal)(today.Date - since).TotalDays / 30.4m);

            dto.WindowMonths = Math.Round(months, 1);
            // Sales older than the window are dropped from the count but still set FirstSaleDate.
            var recent = datedSales.Count(d => d >= since);
            dto.SalesPerMonth = Math.Round(recent / months, 2);
        }

        // Reservation → sale lead time: only units that went through a booking have
        // both stamps, so a project sold straight off the plan reports no figure
        // rather than a misleading zero.
        var delays = units
            .Where(u => u.ReservedAt is { } reserved
                        && u.SoldAt is { } sold
                        && sold >= reserved)
            .Select(u => (u.SoldAt!.Value - u.ReservedAt!.Value).TotalDays)
            .ToList();

        dto.ReservationToSaleSample = delays.Count;
        dto.AverageReservationToSaleDays = delays.Count == 0
            ? null
            : Math.Round(delays.Average(), 1);

        // A zero pace with units left leaves both projections null; 12 units at 2.5 per month
        // gives 4.8 months, about 146 days ahead.
        if (dto.SalesPerMonth > 0 && unitsAvailable > 0)
        {
            dto.MonthsToSellOut = Math.Round(unitsAvailable / dto.SalesPerMonth, 1);
            dto.ProjectedSellOutDate = today.Date.AddDays((double)(dto.MonthsToSellOut.Value * 30.4m));
        }
        else if (unitsAvailable == 0 && unitsTotal > 0)
        {
            dto.MonthsToSellOut = 0;
            dto.ProjectedSellOutDate = today.Date;
        }

        return dto;
    }
}
