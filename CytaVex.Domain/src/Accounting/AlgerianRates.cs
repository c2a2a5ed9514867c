namespace CytaVex.Accounting;

/// <summary>
/// Taux applicables en Algérie (rappel constant ; la vérité de référence est
/// VatRateSetting pour pouvoir changer un taux dans le temps sans toucher au code).
/// </summary>
public static class AlgerianRates
{
    /// <summary>TVA Algérie : taux normal 19 %, taux réduit 9 %, exonéré 0 %.</summary>
    public static readonly IReadOnlyList<int> Percents = [19, 9, 0];

    /// <summary>Date effective des taux de référence (pas de péremption).</summary>
    public static readonly DateTime Always = new(2000, 1, 1);

    /// <summary>
    /// Holds the same three rates as Percents, in the same order, so keep both lists in step when a
    /// rate changes.
    /// </summary>
    public static readonly IReadOnlyList<(int Percent, string Name)> Named =
    [
        (19, "Taux normal"),
        (9,  "Taux réduit"),
        (0,  "Exonéré")
    ];
}
