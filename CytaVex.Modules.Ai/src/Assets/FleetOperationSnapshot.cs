namespace CytaVex.Modules.Ai.Assets;

/// <summary>
/// Immutable set of monthly fleet operating figures; properties are init-only, so a changed figure
/// means a new snapshot built with a with-expression.
/// </summary>
public sealed record FleetOperationSnapshot
{
    public decimal MonthlyConsumption { get; init; }
    public decimal MonthlyFuelCost { get; init; }
    public decimal MonthlyMaintenanceCost { get; init; }
    public decimal TotalMonthlyOperatingCost { get; init; }
    public decimal AverageAgeYears { get; init; }
    public decimal OdometerTotal { get; init; }
    public decimal KmPerAsset { get; init; }
    public decimal CoveredKm { get; init; }
    public decimal CoveredCost { get; init; }
    public int OpenMaintenanceAlerts { get; init; }
    public int CriticalMaintenanceAlerts { get; init; }
    public decimal SplittableCost { get; init; }
    /// <summary>
    /// Defaults to an empty list so readers can enumerate site loads without a null check.
    /// </summary>
    public IReadOnlyList<FleetSiteLoadSnapshot> SiteLoads { get; init; } = [];
    public decimal PeakSiteLoadPercent { get; init; }
    /// <summary>
    /// Empty string rather than null when no peak site is set.
    /// </summary>
    public string PeakSiteCode { get; init; } = "";
}
