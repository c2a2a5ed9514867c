namespace CytaVex.Print.Documents;

/// <summary>
/// Lecture analytique d'un chantier : ce qu'il a coûté, en nature — les sorties
/// de stock valorisées —, ce qu'il a rapporté — le paiement client —, et la marge
/// qui résulte des deux. Les bases et la marge ne sont pas des questions de
/// langue, mais des montants conformes à <c>FrenchTypography</c>.
/// </summary>
public sealed class SiteAnalytics
{
    public required string ProjectName { get; init; }

    public string AsOf { get; init; } = string.Empty;

    /// <summary>
    /// Totals and margin arrive as already-formatted text, so nothing here recomputes or checks
    /// that the margin equals revenue minus cost.
    /// </summary>
    public string CostTotal { get; init; } = string.Empty;

    public string RevenueTotal { get; init; } = string.Empty;

    public string Margin { get; init; } = string.Empty;

    public string MarginPercent { get; init; } = string.Empty;

    /// <summary>
    /// Cost and revenue breakdowns default to empty lists so templates can iterate them without a
    /// null check.
    /// </summary>
    public IReadOnlyList<AnalyticsNature> Costs { get; init; } = Array.Empty<AnalyticsNature>();

    public IReadOnlyList<AnalyticsNature> Revenues { get; init; } = Array.Empty<AnalyticsNature>();
}
