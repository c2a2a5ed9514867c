/*
 * Strips the time of day in both directions, so a bound DateTime always holds midnight. Going out,
 * it returns a DateTimeOffset only when the target type is one. Coming back, it always returns a
 * DateTime.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>Drops the time of a date; a date picker's DateTimeOffset comes back as a DateTime.</summary>
public class DateTimeToDateConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value switch
        {
            DateTime d when targetType == typeof(DateTimeOffset) || targetType == typeof(DateTimeOffset?) => new DateTimeOffset(d.Date),
            DateTime d => d.Date,
            DateTimeOffset o => o.Date,
            _ => null
        };

    /// <summary>
    /// Anything other than the two date types, null included, converts back to null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value switch
        {
            DateTimeOffset o => o.Date,
            DateTime d => d.Date,
            _ => null
        };
}
