namespace CytaVex.Print.Documents;

/// <summary>
/// Phase-budget report: per-phase estimate vs committed vs gap for a worksite.
/// Pure presentation DTO: every monetary figure is already formatted as
/// display text.
/// </summary>
public sealed class PhaseBudget
{
    public required string SiteName { get; init; }
    public string AsOf { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty list, so a report with no phases still prints its totals without a null
    /// check.
    /// </summary>
    public IReadOnlyList<PhaseBudgetLine> Lines { get; init; } = Array.Empty<PhaseBudgetLine>();
    public string BudgetTotal { get; init; } = string.Empty;
    public string CommittedTotal { get; init; } = string.Empty;
    public string GapTotal { get; init; } = string.Empty;
    /// <summary>
    /// Null when the view supplies no unallocated figure; unlike the totals above, this is never
    /// defaulted to empty text.
    /// </summary>
    public string? Unallocated { get; init; }
}
