using CytaVex.Ai;

namespace CytaVex.Modules.Ai.Services;

/// Le texte d'un PDF.
public class PdfTextReaderService : IPdfTextReader
{
    /// <summary>
    /// Check treats any non-blank result here as text the document already carries.
    /// </summary>
    public string? FullText(byte[] content) => PdfText.FullText(content);
}
