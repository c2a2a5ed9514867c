using UglyToad.PdfPig;

namespace CytaVex.Ai;

/// <summary>Reads the text out of a PDF.
/// <para>Bounded in two ways, because a document is untrusted input with no length limit: only the
/// first pages are read, and the text is cut to a fixed length.</para>
/// </summary>
public static class PdfText
{
    /// <summary>The number of pages read.</summary>
    private const int MaxPages = 16;

    /// <summary>The longest text returned for one document.</summary>
    private const int MaxCharacters = 12_000;

    /// <summary>A PDF's text, bounded and normalised.</summary>
    /// <param name="content">A complete PDF document.</param>
    /// <returns>A PDF's text, or <c>null</c> when there is none: a corrupt file or an empty document.</returns>
    public static string? FullText(byte[] content)
    {
        if (content is null || content.Length == 0)
            return null;

        string raw;
        try
        {
            var text = new System.Text.StringBuilder();
            using var document = PdfDocument.Open(content);
            int read = 0;
            foreach (var page in document.GetPages())
            {
                // The counter is checked before it is incremented, so the seventeenth page ends
                // the loop and at most MaxPages pages are read.
                if (read++ >= MaxPages)
                    break;

                text.Append(page.Text).Append('\n');
            }
            raw = text.ToString();
        }
        catch (Exception)
        {
            // A file that fails to open or read gives no text, the same as an empty one.
            return null;
        }

        string? readable = DocumentText.Normalise(raw);
        // The cut comes after normalising, so the limit applies to the returned text.
        return readable is null || readable.Length <= MaxCharacters ? readable : readable[..MaxCharacters];
    }
}
