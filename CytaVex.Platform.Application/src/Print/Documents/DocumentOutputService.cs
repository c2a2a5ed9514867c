using CytaVex.Helpers;

namespace CytaVex.Print.Documents;

public class DocumentOutputService : IDocumentOutput
{
    /// <summary>Downloads have to outlive the click that produced them, they can be kept or printed later.</summary>
    private static readonly TimeSpan Retention = TimeSpan.FromDays(30);

    private readonly IDocumentPdf _pdf;

    public DocumentOutputService(IDocumentPdf pdf)
    {
        _pdf = pdf;
    }

    public async Task<string> OpenAsync(DocumentResult document)
    {
        var folder = Folder();
        // Runs on every open. Nothing else clears old output.
        Cleanup(folder);

        // A document with the same file name overwrites the earlier output.
        var path = Path.Combine(folder, document.FileName + ".html");
        // UTF-8 without a byte order mark.
        await File.WriteAllTextAsync(path, document.Html, new System.Text.UTF8Encoding(false));

        // Falls back to the HTML file when no PDF could be produced.
        var pdf = await _pdf.FromHtmlFileAsync(path, Path.ChangeExtension(path, ".pdf"));
        var target = pdf ?? path;

        UrlUtils.OpenUrl(target);

        return target;
    }

    private static string Folder()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create),
            "CytaVexDocuments",
            "Documents");

        Directory.CreateDirectory(folder);

        return folder;
    }

    /// <summary>
    /// Best-effort: a file the shell still has open cannot be deleted, and that is not worth failing an export for.
    /// HTML and PDF by extension rather than everything in the folder.
    /// </summary>
    private static void Cleanup(string folder)
    {
        // An exception ends the pass, and any remaining old files wait for the next export.
        try
        {
            // Both sides are UTC, so a clock change cannot shift the 30-day cutoff.
            var cutoff = DateTime.UtcNow - Retention;

            foreach (var file in Directory.EnumerateFiles(folder)
                .Where(file => file.EndsWith(".html", StringComparison.OrdinalIgnoreCase)
                    || file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)))
            {
                // Age counts from the last write, so rewriting a file restarts its 30 days.
                if (File.GetLastWriteTimeUtc(file) < cutoff)
                {
                    File.Delete(file);
                }
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
