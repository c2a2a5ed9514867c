namespace CytaVex.Apps.MVVM.Services.Theming;

/// <summary>
/// The two brushes of a chip drawn in an accent: a soft fill and a strong text. An accent brush
/// key such as "GreenBrush" gives "GreenSoftBrush" and "GreenStrongBrush"; an accent the theme
/// has no chip colours for is drawn in gray.
/// </summary>
public static class ChipPalette
{
    private static readonly HashSet<string> Accents =
        ["Green", "Red", "Gold", "Gray", "Blue", "Brown", "SaturatedBlue", "BlackVeryCloseToBlue"];

    public static string Soft(string accentBrushKey) => Accent(accentBrushKey) + "SoftBrush";

    public static string Strong(string accentBrushKey) => Accent(accentBrushKey) + "StrongBrush";

    private static string Accent(string accentBrushKey)
    {
        var accent = accentBrushKey?.EndsWith("Brush", StringComparison.Ordinal) == true
            ? accentBrushKey[..^"Brush".Length]
            : accentBrushKey;
        return accent is not null && Accents.Contains(accent) ? accent : "Gray";
    }
}
