namespace CytaVex.Projects;

/// <summary>
/// Suggests a fair payment schedule for the unscheduled rest of a unit's price: an optional
/// down payment on the start date, then equal monthly instalments. Amounts are rounded to the
/// cent and the last instalment takes the rounding difference, so the instalments always add up
/// to the amount. Percentages are of the amount generated.
/// </summary>
public static class ScheduleGenerator
{
    public static List<GeneratedInstalment> Generate(decimal amount, decimal downPercent, int months, DateTime startDate)
    {
        if (amount <= 0)
            throw new ArgumentException("Le montant à planifier doit être positif.", nameof(amount));
        if (downPercent < 0 || downPercent > 100)
            throw new ArgumentException("L'apport doit être compris entre 0 et 100 %.", nameof(downPercent));
        if (months < 1 && downPercent < 100)
            throw new ArgumentException("Il faut au moins une mensualité.", nameof(months));

        var start = startDate.Date;
        var instalments = new List<GeneratedInstalment>();
        var down = Math.Round(amount * downPercent / 100m, 2, MidpointRounding.AwayFromZero);
        if (down > 0)
            instalments.Add(new GeneratedInstalment(start, down, Share(down, amount)));

        var rest = amount - down;
        if (rest <= 0)
            return instalments;

        // Without a down payment the first instalment falls on the start date itself.
        var firstOffset = down > 0 ? 1 : 0;
        var monthly = Math.Round(rest / months, 2, MidpointRounding.AwayFromZero);
        for (var i = 0; i < months; i++)
        {
            var value = i == months - 1 ? rest - monthly * (months - 1) : monthly;
            instalments.Add(new GeneratedInstalment(start.AddMonths(firstOffset + i), value, Share(value, amount)));
        }

        return instalments;
    }

    private static double Share(decimal part, decimal whole) => (double)Math.Round(part / whole * 100m, 2);
}
