using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace CytaVex.Modules.Chantier.Converters;

/// <summary>
/// Largeur d'une barre de l'échéancier : un pourcentage appliqué à la largeur de la piste.
/// </summary>
public sealed class TimelineWidthConverter : IMultiValueConverter
{
    public static readonly TimelineWidthConverter Instance = new();

    /// <summary>
    /// Width is track times percent over 100, e.g. 25 percent of a 400 track gives 100; negatives
    /// clamp to 0.
    /// </summary>
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (Read(values) is not ({ } percent, { } track)) return 0d;
        return Math.Max(0d, track * percent / 100d);
    }

    /// <summary>
    /// Returns null for fewer than two values, a percent that is not a double, decimal or int, or a
    /// track that is not a positive double.
    /// </summary>
    internal static (double Percent, double Track)? Read(IList<object?> values)
    {
        if (values.Count < 2) return null;
        double Value(object? v) => v switch
        {
            double d => d,
            decimal m => (double)m,
            int i => i,
            _ => double.NaN,
        };

        var percent = Value(values[0]);
        // The track must already be a double; any other type counts as not yet measured.
        if (values[1] is not double track || double.IsNaN(percent) || double.IsNaN(track) || track <= 0) return null;
        return (percent, track);
    }
}

/// <summary>
/// Marge gauche d'une barre : un pourcentage appliqué à la largeur de la piste.
/// </summary>
public sealed class TimelineOffsetConverter : IMultiValueConverter
{
    public static readonly TimelineOffsetConverter Instance = new();

    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (TimelineWidthConverter.Read(values) is not ({ } percent, { } track))
        {
            return new Thickness(0);
        }

        // Same percent-of-track rule as the width, applied to the left margin only and clamped at
        // 0.
        return new Thickness(Math.Max(0, track * percent / 100d), 0, 0, 0);
    }
}
