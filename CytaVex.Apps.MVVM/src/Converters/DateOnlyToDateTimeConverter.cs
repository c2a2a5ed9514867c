/*
 * Lets a DateOnly bind to pickers that hold DateTime or DateTimeOffset. Going out, it becomes
 * midnight of that day, wrapped as a DateTimeOffset only when the target asks for one. Coming
 * back, the picker's date part is kept and any time is dropped.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>A DateOnly shown in a date picker (DateTime or DateTimeOffset), and back.</summary>
public class DateOnlyToDateTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not DateOnly date)
            return null;
        var dateTime = date.ToDateTime(TimeOnly.MinValue);
        // The DateTime built here has unspecified kind, so the DateTimeOffset constructor gives it
        // the local offset.
        return targetType == typeof(DateTimeOffset) || targetType == typeof(DateTimeOffset?) ? new DateTimeOffset(dateTime) : dateTime;
    }

    /// <summary>
    /// Any other value, null included, converts back to null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value switch
        {
            DateTimeOffset o => DateOnly.FromDateTime(o.DateTime),
            DateTime d => DateOnly.FromDateTime(d),
            _ => null
        };
}
