/*
 * Converts PDF pages to PNG images through PDFtoImage and SkiaSharp, and counts the pages of a
 * PDF. Each method catches any exception, logs a warning and returns what it has, zero or null
 * instead of throwing, so callers must read those values as failure.
 */
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Logging;
using PDFtoImage;

namespace CytaVex.Modules.Ai.Services;

/// <summary>
/// Rendu des pages d'un PDF en PNG, pour la lecture d'un document scanné.
/// </summary>
public class PdfPageRenderService : IPdfPageRenderer
{
    /// <summary>
    /// RenderPages stops once this many images are encoded, so later pages are never rendered.
    /// </summary>
    public const int MaxPages = 3;
    /// <summary>
    /// This resolution is used only by RenderPages; RenderPage takes its own dpi, 110 by default.
    /// </summary>
    private const int Dpi = 130;

    public IReadOnlyList<byte[]> RenderPages(byte[] content)
    {
        var images = new List<byte[]>();
        try
        {
            var options = new RenderOptions(Dpi);
            foreach (var page in Conversion.ToImages(content, options: options))
            {
                // Each page bitmap and its encoded data are disposed as soon as the bytes are
                // copied, so only the PNG arrays stay in memory.
                using (page)
                using (var image = SkiaSharp.SKImage.FromBitmap(page))
                using (var encoded = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 90))
                {
                    images.Add(encoded.ToArray());
                }
                // The test comes after the add, so the list never holds more than MaxPages images.
                if (images.Count >= MaxPages)
                {
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // Pages encoded before the failure stay in the list and are returned.
            AppLog.Warning(ex, "Rendu des pages d'un PDF scanné");
        }

        return images;
    }

    public int PageCount(byte[] content)
    {
        try
        {
            return Conversion.GetPageCount(content);
        }
        catch (Exception ex)
        {
            AppLog.Warning(ex, "Comptage des pages d'un PDF");
            // Zero also stands for a PDF that could not be opened.
            return 0;
        }
    }

    public byte[]? RenderPage(byte[] content, int pageIndex, int dpi = 110)
    {
        try
        {
            using var page = Conversion.ToImage(content, pageIndex, options: new RenderOptions(dpi));
            using var image = SkiaSharp.SKImage.FromBitmap(page);
            using var encoded = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 90);
            return encoded.ToArray();
        }
        catch (Exception ex)
        {
            AppLog.Warning(ex, "Rendu de la page {Page} d'un PDF", pageIndex);
            // Null marks a failed render, whether from a bad page index or from unreadable
            // content.
            return null;
        }
    }
}
