using Avalonia.Media;
using CytaVex.Apps.MVVM.Services.Theming;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace CytaVex.Modules.Home.Models;

// Single source of truth for chart colors: reads the current theme colors at call time
// and exposes Avalonia brushes + SolidColorPaints (LiveCharts series/axes) derived
// from the same values.
public static class ChartColors
{
    /// <summary>
    /// Builds a new paint from the current theme on every read; a theme switch reaches only callers
    /// that read again. Alpha 110 of 255 makes grid lines translucent.
    /// </summary>
    public static SolidColorPaint GridLinePaint => new(TokenColor("CardBorderBrush", alpha: 110));

    public static SolidColorPaint LabelPaint => new(TokenColor("GrayForegroundBrush"));

    public static SolidColorPaint SeriesPaint(string token) => new(TokenColor(token));

    // Brush for an accent key ("BlueBrush", "PinkBrush", ...), reading the theme at call time.
    public static SolidColorBrush LegendBrush(string token) => SolidColorBrush.Parse(TokenHex(token));

    /// <summary>
    /// The given alpha replaces whatever alpha the theme colour has.
    /// </summary>
    private static SKColor TokenColor(string token, byte alpha = 0xFF) =>
        SKColor.Parse(TokenHex(token)).WithAlpha(alpha);

    // Falls back to grey if the current theme has no such token.
    private static string TokenHex(string token) =>
        ThemeService.Instance.CurrentTheme.Colors.GetValueOrDefault(token, "#808080");
}
