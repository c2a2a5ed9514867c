namespace CytaVex.Print.Documents;

/// <summary>
/// One row of a phase budget-vs-committed table.
/// </summary>
public sealed record PhaseBudgetLine(string PhaseName, string Budget, string Committed, string Gap, string GapPercent, bool IsOverrun);
