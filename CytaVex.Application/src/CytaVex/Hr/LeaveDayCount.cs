namespace CytaVex.Hr;

/// <summary>
/// How many days a leave from <paramref name="from"/> to <paramref name="to"/> takes — every day
/// in the span, less the distinct <paramref name="holidays"/> that fall within it.
///
/// Kept static and pure, as its business rule is, so a change to the rule is checked alone.
/// </summary>
public static class LeaveDayCount
{
    public static decimal Between(DateTime from, DateTime to, IReadOnlyCollection<DateTime> holidays)
    {
        // A reversed range counts as zero days rather than a negative number.
        if (to.Date < from.Date)
        {
            return 0m;
        }

        // Both ends count and times of day are dropped, so 3 to 7 March gives 5 days.
        var span = (to.Date - from.Date).Days + 1m;
        // Holidays are compared by date and counted once each, so a duplicate or a holiday with a
        // time still removes one day.
        var bankHolidays = holidays.Select(holiday => holiday.Date).Distinct()
            .Count(holiday => holiday >= from.Date && holiday <= to.Date);
        return Math.Max(0m, span - bankHolidays);
    }
}
