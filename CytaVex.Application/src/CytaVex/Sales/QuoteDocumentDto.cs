namespace CytaVex.Sales;

/// <summary>
/// A rendered commercial proposal, printable as a PDF.
/// </summary>
public sealed class QuoteDocumentDto
{
    /// <summary>
    /// Rendered HTML that is later printed to PDF; SuggestedFileName is only a hint for the
    /// download name.
    /// </summary>
    public string Html { get; set; } = string.Empty;
    public string SuggestedFileName { get; set; } = string.Empty;
}
