namespace CytaVex.Accounting;

/// <summary>
/// Amortissement linéaire, prorata temporis à l'acquisition.
/// </summary>
public static class Depreciation
{
    public static List<DepreciationYear> Compute(decimal cost, int durationYears, DateTime acquisition)
    {
        if (cost <= 0)
        {
            throw new ArgumentException("Le coût doit être positif.", nameof(cost));
        }

        if (durationYears <= 0)
        {
            throw new ArgumentException("La durée doit être d'au moins un an.", nameof(durationYears));
        }

        // Example: cost 1000 over 3 years gives an annual charge of 333.33.
        var annual = Math.Round(cost / durationYears, 2, MidpointRounding.AwayFromZero);

        // Prorata temporis à l'acquisition : on ne compte que les mois restants de l'exercice.
        var monthsInFirstYear = 12 - acquisition.Month + 1;
        // Acquired in October: 3 months, so 333.33 × 3 / 12 = 83.33 for the first year.
        var firstYear = Math.Round(annual * monthsInFirstYear / 12, 2, MidpointRounding.AwayFromZero);

        var schedule = new List<DepreciationYear>();
        var cumulative = 0m;
        var year = acquisition.Year;
        while (cumulative < cost)
        {
            var dotation = schedule.Count == 0 ? firstYear : annual;

            // Stops either when the cost is reached or at the last year of the plan: durationYears
            // rows, plus one extra year that takes the remainder when the first year is prorated.
            if (cumulative + dotation >= cost
                || schedule.Count == (monthsInFirstYear == 12 ? durationYears - 1 : durationYears))
            {
                // La dernière annuité absorbe l'arrondi : le cumul amortisable est le coût au centime.
                dotation = cost - cumulative;
            }

            cumulative += dotation;
            schedule.Add(new DepreciationYear(year, dotation, cumulative, cost - cumulative));
            year++;
        }

        return schedule;
    }

    /// <summary>Dotation due au titre de l'exercice de cession, arrêtée au mois de cession.</summary>
    public static decimal DotationUntil(decimal cost, int durationYears, DateTime acquisition, DateTime disposal)
    {
        if (disposal < acquisition)
        {
            return 0;
        }

        // Years before the sale come from the full schedule; only the sale year is cut at the
        // disposal month.
        var through = CumulatedThrough(cost, durationYears, acquisition, disposal.Year - 1);
        var remaining = cost - through;
        if (remaining <= 0)
        {
            return 0;
        }

        var annual = Math.Round(cost / durationYears, 2, MidpointRounding.AwayFromZero);
        // When bought and sold in the same year, the months run from acquisition month through
        // disposal month inclusive.
        var startMonth = disposal.Year == acquisition.Year ? acquisition.Month : 1;
        var months = disposal.Month - startMonth + 1;
        // Capped at what is left to depreciate so the cumulative total never exceeds cost.
        return Math.Min(Math.Round(annual * months / 12, 2, MidpointRounding.AwayFromZero), remaining);
    }

    public static decimal CumulatedThrough(decimal cost, int durationYears, DateTime acquisition, int year)
    {
        var cumulated = 0m;
        foreach (var row in Compute(cost, durationYears, acquisition))
        {
            // The schedule is in ascending year order, so the last row at or before the year holds
            // the cumulative total.
            if (row.Year <= year)
            {
                cumulated = row.CumulativeEnd;
            }
        }

        return cumulated;
    }

    public static decimal DotationFor(decimal cost, int durationYears, DateTime acquisition, int year)
    {
        foreach (var row in Compute(cost, durationYears, acquisition))
        {
            if (row.Year == year)
            {
                return row.Dotation;
            }
        }

        // Years outside the schedule carry no charge.
        return 0;
    }
}
