using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// File sizes in the largest unit that keeps the figure at or above 1: "1,5 Mo", "1.5 MB".
/// </summary>
public static class FileSize
{
    private static readonly string[] FrenchUnits = ["o", "Ko", "Mo", "Go", "To"];
    private static readonly string[] EnglishUnits = ["B", "KB", "MB", "GB", "TB"];

    public static string Format(long bytes)
    {
        var localizer = LanguageLocalizer.Instance;
        var units = localizer.Language == "fr" ? FrenchUnits : EnglishUnits;
        double size = Math.Max(0, bytes);
        var unit = 0;
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        return size.ToString(unit == 0 ? "0" : "0.#", localizer.Culture) + "\u00A0" + units[unit];
    }
}
