namespace CytaVex.Print.Documents;

/// <summary>
/// An owner's statement over a period: read-only and already formatted, ready to show and to print.
/// </summary>
public sealed class OwnerStatement
{
    /// <summary>
    /// OwnerName has no default and stays null unless the builder sets it.
    /// </summary>
    public string OwnerName { get; init; }

    public string From { get; init; } = string.Empty;
    public string To { get; init; } = string.Empty;
    public string OpeningBalance { get; init; } = string.Empty;

    /// <summary>
    /// Lines defaults to an empty array, never null.
    /// </summary>
    public IReadOnlyList<OwnerStatementLine> Lines { get; init; } = Array.Empty<OwnerStatementLine>();

    /// <summary>
    /// All four totals default to empty strings, never null.
    /// </summary>
    public string Collected { get; init; } = string.Empty;
    public string Fees { get; init; } = string.Empty;
    public string PaidOut { get; init; } = string.Empty;
    public string ClosingBalance { get; init; } = string.Empty;
}
