using CytaVex.Formatting;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Percentages as the screens write them: "12,5 %".
/// </summary>
public static class Percent
{
    public static string Format(decimal value, int decimals = 0) =>
        FrenchTypography.Percent(value, FrenchTypography.French, decimals);
}
