namespace CytaVex.Print.Documents;

/// <summary>
/// Stand-in for the HTML-to-PDF converter (a headless browser engine), which this build does not
/// ship. It converts nothing: <see cref="IsAvailable"/> is false and the conversions return null,
/// so documents open as their HTML file, which prints from any browser.
/// </summary>
public sealed class HtmlOnlyDocumentPdf : IDocumentPdf
{
    public bool IsAvailable => false;

    public Task<string> FromHtmlFileAsync(string htmlPath, string pdfPath) => Task.FromResult<string>(null);

    public Task<string> ImageFromHtmlFileAsync(string htmlPath, string imagePath, int width, int height) =>
        Task.FromResult<string>(null);
}
