namespace CytaVex.Accounting;

/// <summary>
/// Une annuité du tableau d'amortissement linéaire d'un <see cref="FixedAssetDto"/>.
/// </summary>
/// <param name="Year">Exercice comptable.</param>
/// <param name="Dotation">Dotation de l'exercice (charge).</param>
/// <param name="CumulativeEnd">Amortissements cumulés à la clôture de l'exercice.</param>
/// <param name="NetBookValue">Valeur nette comptable à la clôture.</param>
public readonly record struct DepreciationYear(int Year, decimal Dotation, decimal CumulativeEnd, decimal NetBookValue);
