namespace CytaVex.Projects;

/// <summary>
/// Les termes de la méthode comparative, pour un lot : la référence (celle du lot
/// si elle est posée, la grille sinon), le prix convenu et la décote. Tout est
/// calculé ici, une seule fois, pour que le site et le back-office montrent les
/// mêmes chiffres.
/// </summary>
public static class UnitPricing
{
    /// <summary>Terme 1 d'un appartement ou d'un local : surface × prix grille du m².</summary>
    public static decimal? ReferenceByArea(decimal? gridPricePerM2, double areaInM2)
        => gridPricePerM2 is > 0 && areaInM2 > 0
            ? Math.Round(gridPricePerM2.Value * (decimal)areaInM2, 2)
            : null;

    /// <summary>Terme 1 d'un parking : le prix grille, à l'unité.</summary>
    public static decimal? ReferenceByUnit(decimal? gridPricePerUnit)
        => gridPricePerUnit is > 0 ? gridPricePerUnit : null;

    /// <summary>
    /// La décote, en %, entre la référence et le prix convenu — la marge, soit
    /// (référence − prix) / référence, pas l'écart rapporté au prix convenu.
    /// Positive quand le prix est en dessous du marché (
    /// « Prix de marché »). Aucun reflet : le
    /// signe dit déjà le sens, par-dessus ou en dessous.
    /// </summary>
    public static double? Discount(decimal? reference, decimal? agreedPrice)
        => reference is > 0 && agreedPrice is > 0
            ? (double)Math.Round((reference.Value - agreedPrice.Value) / reference.Value * 100m, 2)
            : null;

    /// <summary>Le prix convenu : celui du devis s'il est posé, sinon surface × prix grille du m².</summary>
    public static decimal Agreed(decimal? amount, double areaInM2, decimal pricePerM2)
        => amount is > 0 ? amount.Value : (decimal)areaInM2 * pricePerM2;

    /// <summary>La référence : celle qu'on a saisie sur le lot, sinon celle de la grille.</summary>
    public static decimal? Reference(decimal? recorded, decimal? fromGrid)
        => recorded is > 0 ? recorded : fromGrid;
}
