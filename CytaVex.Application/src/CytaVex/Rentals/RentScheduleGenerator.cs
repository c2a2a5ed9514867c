
namespace CytaVex.Rentals;

/// <summary>Un loyer calculé, avant toute persistance.</summary>
public record GeneratedRent(DateTime Period, DateTime DueDate, decimal Amount, bool IsProrated);

/// <summary>
/// Génère l'échéancier de loyers d'un bail, sans persistance.
/// </summary>
public static class RentScheduleGenerator
{
    /// <summary>
    /// Periods are first days of month, from the start month up to and including the month holding
    /// the last leased day. annualIndexationPercent is not applied here.
    /// </summary>
    public static List<GeneratedRent> Generate(
        DateTime startDate,
        int durationMonths,
        decimal monthlyRent,
        decimal monthlyCharges,
        int dueDayOfMonth,
        decimal? annualIndexationPercent = null,
        RentPeriodicity periodicity = RentPeriodicity.Monthly)
    {
        // Zero months would produce an end date before the start and an empty schedule.
        if (durationMonths < 1) throw new ArgumentException("La durée doit être d'au moins un mois.", nameof(durationMonths));
        if (monthlyRent <= 0) throw new ArgumentException("Le loyer doit être positif.", nameof(monthlyRent));

        var start = startDate.Date;
        var total = monthlyRent + monthlyCharges;

        // Le bail s'étire du mois d'effet jusqu'après durationMonths mois, à la date fixée.
        var end = start.AddMonths(durationMonths).AddDays(-1);

        var months = new List<GeneratedRent>();
        for (var month = new DateTime(start.Year, start.Month, 1); month <= end; month = month.AddMonths(1))
        {
            var daysInMonth = DateTime.DaysInMonth(month.Year, month.Month);
            var monthEnd = month.AddDays(daysInMonth - 1);

            // Prorata sur les jours effectivement occupés dans ce mois.
            var from = start > month ? start : month;
            var to = monthEnd > end ? end : monthEnd;
            // Both bounds are inclusive, hence the +1: the 15th to the 31st of a 31-day month is
            // 17 days.
            var occupied = (to - from).Days + 1;
            var prorated = occupied < daysInMonth;

            // Prorated months are rounded on their own; full months keep the exact rent plus
            // charges.
            var amount = prorated
                ? Math.Round(total * occupied / daysInMonth, 2, MidpointRounding.AwayFromZero)
                : total;

            months.Add(new GeneratedRent(month, DueDateFor(month, dueDayOfMonth), amount, prorated));
        }

        if (periodicity == RentPeriodicity.Monthly) return months;

        // Terme trimestriel, semestriel ou annuel : on regroupe les mois par terme. Le loyer dû d'un
        // terme est la somme des mois qu'il couvre, et il est exigible au premier mois du terme.
        // Sans cette étape, un bail trimestriel produirait une échéance par mois.
        return GroupIntoTerms(months, LeaseTerms.MonthsPer(periodicity));
    }
    // Regroupe les mois en termes de loyer.
    private static List<GeneratedRent> GroupIntoTerms(List<GeneratedRent> months, int monthsPerTerm)
    {
        var terms = new List<GeneratedRent>();
        for (var index = 0; index < months.Count; index += monthsPerTerm)
        {
            // The last term may hold fewer months when the duration is not a multiple of the term
            // length.
            var covered = months.GetRange(index, Math.Min(monthsPerTerm, months.Count - index));
            var first = covered[0];   // échéance = premier mois du terme
            terms.Add(new GeneratedRent(
                first.Period,
                first.DueDate,
                covered.Sum(month => month.Amount),
                covered.Count < monthsPerTerm || covered.Exists(month => month.IsProrated)));
        }
        return terms;
    }

    /// <summary>
    /// Rounds after each year, so the result compounds on rounded amounts: 1000 at 2 % over 2 years
    /// gives 1020, then 1040.40.
    /// </summary>
    public static decimal IndexedRent(decimal rent, decimal percent, int years)
    {
        if (percent <= 0 || years <= 0) return rent;

        var indexed = rent;
        for (var year = 0; year < years; year++)
            indexed = Math.Round(indexed * (1 + percent / 100m), 2, MidpointRounding.AwayFromZero);
        return indexed;
    }

    private static decimal Indexed(decimal amount, DateTime period, DateTime start, decimal? percent)
    {
        // Indexation annuelle aux dates anniversaires du bail.
        if (percent == null || percent <= 0) return amount;

        // Counts whole months between the two periods, then integer division gives whole completed
        // years; days are ignored.
        var years = (period.Year - start.Year) * 12 + (period.Month - start.Month);
        years /= 12;
        if (years <= 0) return amount;

        var factor = 1m;
        for (var year = 0; year < years; year++) factor *= 1 + percent.Value / 100m;

        // Unlike IndexedRent, the factor is compounded unrounded and rounded once at the end.
        return Math.Round(amount * factor, 2, MidpointRounding.AwayFromZero);
    }

    private static DateTime DueDateFor(DateTime period, int dueDayOfMonth)
    {
        // Jour d'échéance borné au dernier jour du mois.
        var day = Math.Clamp(dueDayOfMonth, 1, 31);
        var daysInMonth = DateTime.DaysInMonth(period.Year, period.Month);
        return new DateTime(period.Year, period.Month, Math.Min(day, daysInMonth));
    }
}
