namespace CytaVex.Print.Documents;

/// <summary>
/// The cash journal in the shape the page wants: its title fragments, one
/// <see cref="CashJournalLine"/> per filtered row in the page's own order — the
/// opening carry-over first when it exists — the empty state, and the totals and
/// balance block. Every word is already laid out, so the document and the
/// approximation the user prints from cannot tell different stories about one
/// period.
/// </summary>
public sealed class CashJournal
{
    /// <summary>Key, not text — the page composes its title from parts.</summary>
    public string TitleKey { get; init; } = string.Empty;

    /// <summary>
    /// From and To are formatted text; the document never compares or checks their order.
    /// </summary>
    public string From { get; init; } = string.Empty;

    public string To { get; init; } = string.Empty;

    public string IssuedOn { get; init; } = string.Empty;

    /// <summary>Matches the figures; empty when the period has no carry-over.</summary>
    public string Opening { get; init; } = string.Empty;

    /// <summary>
    /// When an opening carry-over exists it is already the first line, so code reading the lines
    /// must not add Opening a second time.
    /// </summary>
    public IReadOnlyList<CashJournalLine> Lines { get; init; } = [];

    /// <summary>Key, not text — matches why the page shows none.</summary>
    public string EmptyKey { get; init; } = string.Empty;

    /// <summary>Key, not text — matches what the page words balanced and not.</summary>
    public string TotalsKey { get; init; } = string.Empty;

    /// <summary>
    /// The totals and Closing arrive precomputed; nothing here checks that Opening plus TotalIn
    /// minus TotalOut equals Closing.
    /// </summary>
    public string TotalIn { get; init; } = string.Empty;

    public string TotalOut { get; init; } = string.Empty;

    public string Closing { get; init; } = string.Empty;
}
