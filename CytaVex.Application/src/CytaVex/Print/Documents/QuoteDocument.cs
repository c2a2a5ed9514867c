namespace CytaVex.Print.Documents;

/// <summary>
/// Quote: a personalized commercial offer (devis). Pure document data. The
/// amounts are display strings, hence no numeric field.
/// </summary>
public sealed class QuoteDocument
{
    public required string Number { get; init; }
    public string DrawnUpOn { get; init; } = string.Empty;
    /// <summary>
    /// Nullable yet defaults to empty text, so empty means not filled in and null means explicitly
    /// cleared.
    /// </summary>
    public string? ValidUntil { get; init; } = string.Empty;
    public required string ClientName { get; init; }
    public required string PropertyLabel { get; init; }
    public string ListPrice { get; init; } = string.Empty;
    public string ProposedPrice { get; init; } = string.Empty;
    /// <summary>
    /// Free-text notes; null when none.
    /// </summary>
    public string? Notes { get; init; }
}
