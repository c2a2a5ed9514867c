namespace CytaVex.Treasury;

/// <summary>
/// What the French treasury report is rendered from: the month, the computed facts, the narrative
/// and the assumptions text, as the user has seen and possibly edited them.
/// </summary>
public sealed class TreasuryReportInputDto
{
    public int Year { get; set; }
    /// <summary>
    /// This must be 1 to 12, because the report service builds a date from it.
    /// </summary>
    public int Month { get; set; }
    public string NarrativeText { get; set; } = string.Empty;
    /// <summary>
    /// This defaults to an empty facts object, so the report's facts list is empty and never null.
    /// </summary>
    public TreasuryMonthlyFactsDto Facts { get; set; } = new();
    public string AssumptionsText { get; set; } = string.Empty;
}
