using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using CytaVex.Agenda;
using System;
using System.Globalization;

namespace CytaVex.Modules.Agenda.Converters;

/// <summary>
/// Maps an <see cref="AgendaType"/> to a <see cref="Color"/> by resolving a
/// named brush defined in the application resources.
/// Derived classes can override <see cref="KeyFor(AgendaType)"/> to point
/// to a different resource key (eg. the "top layer" palette) while reusing
/// the same resolve logic.
/// </summary>
public class AgendaTypeToBackgroundColorConverter : IValueConverter
{
    /// <summary>Returns the resource key associated with an <see cref="AgendaType"/> values.</summary>
    protected virtual string KeyFor(AgendaType agendaType) => agendaType switch
    {
        AgendaType.VisitProject => "AgendaVisitProjectBrush",
        AgendaType.Payment => "AgendaPaymentBrush",
        AgendaType.DeskVisit => "AgendaDeskVisitBrush",
        AgendaType.SAV => "AgendaSavBrush",
        AgendaType.Absence => "AgendaAbsenceBrush",
        _ => "AgendaOtherBrush"
    };

    /// <summary>
    /// Yields a Color, not a brush, so bind it to a Color property.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null or any non-AgendaType value is treated as Other, so it gets the Other colour rather
        // than failing.
        var agendaType = value is AgendaType t ? t : AgendaType.Other;
        return Resolve(KeyFor(agendaType));
    }

    private static Color Resolve(string key)
    {
        // The palette lives in the theme dictionaries, so the current theme is asked. No running
        // Application, a missing key, or a resource that isn't a solid colour brush (eg. a
        // gradient) all give transparent.
        if (Application.Current?.TryGetResource(key, Application.Current.ActualThemeVariant, out var res) == true &&
            res is ISolidColorBrush brush)
        {
            return brush.Color;
        }
        return Colors.Transparent;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotImplementedException("ConvertBack is not implemented for AgendaTypeToBackgroundColorConverter.");
}
