namespace CytaVex.Listings.Analytics;

/// <summary>KPI bloc nuitées agrégé sur une saison ou l'ensemble d'une période.</summary>
public sealed class NightlySeasonDto
{
    /// <summary>Nom de la saison, "Toutes saisons" si agrégé, "Hors saison" si période partielle non couverte.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Zero here makes OccupancyPercent null instead of dividing by zero.
    /// </summary>
    public int NightsOffered { get; set; }
    /// <summary>
    /// Rounding uses Math.Round's default half-to-even rule, so 49 of 400 nights (12.25) shows
    /// 12.2.
    /// </summary>
    public int NightsOccupied { get; set; }

    /// <summary>Taux en % arrondi à 1 décimale. Null si aucune nuit offerte.</summary>
    public decimal? OccupancyPercent
        => NightsOffered == 0 ? null : Math.Round(100m * NightsOccupied / NightsOffered, 1);

    /// <summary>Chiffre d'affaires via nuitées.</summary>
    public decimal Revenue { get; set; }
}
