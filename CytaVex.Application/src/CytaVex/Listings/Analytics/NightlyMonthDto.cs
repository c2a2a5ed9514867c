namespace CytaVex.Listings.Analytics;

/// <summary>KPI bloc nuitées pour un mois (palette + tableau "Par mois").</summary>
public sealed class NightlyMonthDto
{
    /// <summary>1er jour du mois (UTC).</summary>
    public DateTime Month { get; set; }

    public string Label { get; set; } = string.Empty;
    public int NightsOffered { get; set; }
    /// <summary>
    /// With NightsOffered this gives OccupancyPercent: 45 of 62 nights yields 72.58…, rounded to
    /// 72.6.
    /// </summary>
    public int NightsOccupied { get; set; }
    /// <summary>Taux en % arrondi à 1 décimale. Null si aucune nuit offerte.</summary>
    public decimal? OccupancyPercent
        => NightsOffered == 0 ? null : Math.Round(100m * NightsOccupied / NightsOffered, 1);
    /// <summary>Chiffre d'affaires via nuitées.</summary>
    public decimal Revenue { get; set; }
}
