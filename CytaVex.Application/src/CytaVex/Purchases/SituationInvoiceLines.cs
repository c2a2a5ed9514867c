namespace CytaVex.Purchases;

public static class SituationInvoiceLines {
    /// <summary>
    /// Une situation par ligne du document, au prorata des taux de l'ordre.
    /// </summary>
    /// <remarks>
    /// Le montant est TTC ; l'écriture, elle, porte du HT avec un taux. On prend la part de
    /// chaque taux dans le HT de l'ordre (<paramref name="orderLines"/>) et on découpe le
    /// montant TTC de chaque situation dans la même proportion.
    /// </remarks>
    public static List<SituationLine> Build(
        IReadOnlyList<(Guid Id, int Index, DateTime Date, decimal AmountInclTax, decimal Percent)> situations,
        IReadOnlyList<(int VatRate, decimal AmountExclTax)> orderLines) {

        var shares = RateShares(orderLines);
        var lines  = new List<SituationLine>();

        foreach (var situation in situations) {
            // Situations of zero or a negative amount produce no line at all, so a credit or empty
            // situation never reaches the journal.
            if (situation.AmountInclTax <= 0) continue;

            foreach (var slice in Split(situation.AmountInclTax, shares))
                lines.Add(new SituationLine(
                    situation.Id,
                    situation.Index,
                    situation.Date,
                    slice.AmountInclTax,
                    situation.Percent,
                    slice.Rate,
                    slice.AmountExclTax));
        }

        return lines;
    }

    /// <summary>
    /// La part de chaque taux dans l'ordre, pour découper une situation par taux — seulement les
    /// taux à porter au journal.
    /// </summary>
    /// <remarks>
    /// Un ordre sans aucun taux portant du montant retombe sur un taux unique de 19 %.
    /// </remarks>
    private static List<(int Rate, decimal Share)> RateShares(IReadOnlyList<(int VatRate, decimal AmountExclTax)> orderLines) {
        var shares = PostableRateShares(orderLines);
        // With no rate carrying a positive amount (no lines, or only zero or negative totals), the
        // whole situation is posted at 19 % as a single share of 1.
        return shares.Count > 0 ? shares : [(19, 1m)];
    }

    /// <summary>
    /// La ventilation de <em>cet</em> ordre : chaque taux de TVA qui y porte réellement du
    /// montant HT, et la part que ce taux a eue.
    /// </summary>
    /// <remarks>
    /// Les taux dont le HT cumulé est nul ou négatif sont exclus ; les parts sont calculées entre
    /// les seuls taux restants, pour qu'elles s'ajoutent à 1. Les taux sortent par ordre croissant.
    /// </remarks>
    public static List<(int VatRate, decimal Share)> PostableRateShares(IReadOnlyList<(int VatRate, decimal AmountExclTax)> orderLines) {
        var rows = orderLines
            .GroupBy(line => line.VatRate)
            .Select(group => (Rate: group.Key, AmountExclTax: group.Sum(line => line.AmountExclTax)))
            .Where(group => group.AmountExclTax > 0)
            .OrderBy(group => group.Rate)
            .ToList();

        // Un taux unique prend toute la part, sans diviser.
        if (rows.Count == 0) return [];
        // A single rate gets exactly 1 so that no division can leave it at 0.999… and turn the
        // last-slice remainder into a stray cent.
        if (rows.Count == 1) return [(rows[0].Rate, 1m)];

        var total = rows.Sum(group => group.AmountExclTax);
        // Shares come from exact decimal division and are not rounded; rounding only happens on
        // the amounts in Split. For example, 600 at 7 and 400 at 19 give 0.6 and 0.4.
        return [.. rows.Select(group => (group.Rate, group.AmountExclTax / total))];
    }

    /// <summary>
    /// Découpe un montant TTC proportionnellement aux taux qui portent — chaque taux à son taux,
    /// partie TVA comprise : découper le HT et rajouter la TVA ensuite arrondirait deux fois et
    /// risquerait l'écart d'un centime entre le document et l'écriture.
    /// </summary>
    /// <remarks>
    /// Le dernier taux prend le reste exact, pour que les tranches retombent sur le montant.
    /// </remarks>
    public static List<RateSlice> Split(decimal amountInclTax, IReadOnlyList<(int Rate, decimal Share)> shares) {
        List<RateSlice> slices = [];

        var rest = amountInclTax;
        for (var i = 0; i < shares.Count; i++) {
            var (rate, share) = shares[i];

            // Every share but the last is rounded to the cent, half away from zero; the last takes
            // what remains. With 100.00 split 1/3 and 2/3, the first slice is 33.33 and the last
            // is 66.67, so the slices add back to 100.00 exactly.
            var slice = i == shares.Count - 1 ? rest : Math.Round(amountInclTax * share, 2, MidpointRounding.AwayFromZero);
            rest -= slice;
            // A slice of zero or less is dropped, but it has already been taken off the rest, so
            // the total still balances. A remainder pushed negative by rounding is lost this way
            // rather than posted.
            if (slice <= 0) continue;

            slices.Add(new RateSlice(rate, slice, ExclTaxOf(slice, rate)));
        }

        return slices;
    }

    /// <summary>
    /// Le HT d'un montant TTC au taux donné, à deux décimales.
    /// </summary>
    public static decimal ExclTaxOf(decimal inclTax, int vatRate) =>
        Math.Round(inclTax / (1 + vatRate / 100m), 2, MidpointRounding.AwayFromZero);
}
