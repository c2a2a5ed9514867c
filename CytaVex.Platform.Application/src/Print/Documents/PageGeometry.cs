/*
 * Describes a printed page by paper, orientation and margin preset, and turns it into a CSS @page
 * rule and pixel sizes at 96 pixels per inch. Key and Parse convert to and from the three enum
 * names as a lowercase, hyphen-joined string. Static presets cover the common layouts.
 */
using System;
namespace CytaVex.Print.Documents;

public sealed record PageGeometry(PaperSize Paper, PaperOrientation Orientation, PageMargin Margin)
{
    /// <summary>
    /// For example, A4, Portrait and Standard give "a4-portrait-standard".
    /// </summary>
    public string Key => $"{Paper.ToString().ToLowerInvariant()}-{Orientation.ToString().ToLowerInvariant()}-{Margin.ToString().ToLowerInvariant()}";
    /// <summary>
    /// Parse is the case-insensitive inverse of Key. A blank key, a count of parts other than
    /// three, or an unknown name returns null. Empty parts are removed, so "a4--portrait-standard"
    /// still parses.
    /// </summary>
    public static PageGeometry? Parse(string? key)
    {
        if (string.IsNullOrWhiteSpace(key)) return null;
        var bits = key.Split('-', StringSplitOptions.RemoveEmptyEntries);
        if (bits.Length != 3 || !Enum.TryParse<PaperSize>(bits[0], true, out var paper) || !Enum.TryParse<PaperOrientation>(bits[1], true, out var orientation) || !Enum.TryParse<PageMargin>(bits[2], true, out var margin)) return null;
        return new(paper, orientation, margin);
    }
    public string Css => $"@page {{ size: {SizeCss}; margin: {MarginCss}; }}";
    /// <summary>
    /// Landscape swaps the edges, so A4 landscape is 1123 wide by 794 high.
    /// </summary>
    public int PixelWidth => Orientation == PaperOrientation.Landscape ? LongEdge : ShortEdge;
    public int PixelHeight => Orientation == PaperOrientation.Landscape ? ShortEdge : LongEdge;
    public int MarginTopPixels => Pixels(MarginTopMm);
    public int MarginSidePixels => Pixels(MarginSideMm);
    /// <summary>
    /// A5 edges are 559 by 794, and every other paper size uses 794 by 1123.
    /// </summary>
    private int ShortEdge => Paper == PaperSize.A5 ? 559 : 794; private int LongEdge => Paper == PaperSize.A5 ? 794 : 1123;
    private string SizeCss => Orientation == PaperOrientation.Landscape ? $"{Paper} landscape" : Paper.ToString();
    /// <summary>
    /// Standard, and any preset not named here, falls to the default arm.
    /// </summary>
    private int MarginTopMm => Margin switch { PageMargin.Compact => 14, PageMargin.Letter => 24, _ => 18 };
    private int MarginSideMm => Margin switch { PageMargin.Compact => 14, PageMargin.Letter => 22, _ => 16 };
    private string MarginCss => $"{MarginTopMm}mm {MarginSideMm}mm";
    /// <summary>
    /// Converts millimetres to pixels at 96 per inch, rounding midpoints away from zero, so 16 mm
    /// is 60.47 and becomes 60, and 14 mm is 52.91 and becomes 53.
    /// </summary>
    private static int Pixels(int millimetres) => (int)Math.Round(millimetres * 96d / 25.4, MidpointRounding.AwayFromZero);
    public static PageGeometry A4 { get; } = new(PaperSize.A4, PaperOrientation.Portrait, PageMargin.Standard);
    public static PageGeometry A4Landscape { get; } = new(PaperSize.A4, PaperOrientation.Landscape, PageMargin.Compact);
    public static PageGeometry A5 { get; } = new(PaperSize.A5, PaperOrientation.Portrait, PageMargin.Compact);
    public static PageGeometry A5Landscape { get; } = new(PaperSize.A5, PaperOrientation.Landscape, PageMargin.Compact);
    /// <summary>
    /// Letter here is a margin preset on A4 paper, not a paper size.
    /// </summary>
    public static PageGeometry LetterPage { get; } = new(PaperSize.A4, PaperOrientation.Portrait, PageMargin.Letter);
}
