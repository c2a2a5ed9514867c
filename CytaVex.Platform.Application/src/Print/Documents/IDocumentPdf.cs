namespace CytaVex.Print.Documents;

/// <summary>
/// Convertit un fichier HTML en PDF ou en image.
/// </summary>
public interface IDocumentPdf
{
    /// <summary>
    /// Tells whether conversion can be done here. Check it before calling the conversion methods.
    /// </summary>
    bool IsAvailable { get; }

    Task<string> FromHtmlFileAsync(string htmlPath, string pdfPath);

    /// <summary>
    /// Width and height give the size of the image produced.
    /// </summary>
    Task<string> ImageFromHtmlFileAsync(string htmlPath, string imagePath, int width, int height);
}
