/*
 * Maps a project status string to the name of a chip style class for one-way binding; known
 * statuses match case-insensitively, and any other value, including null, non-string input or an
 * unlisted status, falls back to ChipNeutral.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CytaVex.Modules.Promotions.Converters;

public sealed class StatusBrushConverter : IValueConverter
{
    // Chaque statut → classe de style du chip
    private static readonly Dictionary<string, string> Map = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Commercialisation démarrée"] = "ChipSuccess",
        ["Travaux démarrés"]           = "ChipInfo",
        ["En cours d'étude"]           = "ChipWarning",
        ["Terminé"]                    = "ChipNeutral",
    };

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string s && Map.TryGetValue(s, out var cls) ? cls : "ChipNeutral";

    /// <summary>
    /// One-way only: turning a style class name back into a status throws, so two-way bindings
    /// using this converter fail.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
