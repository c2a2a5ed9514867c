/*
 * One converter serves both text boxes and date pickers. It first normalizes DateTime,
 * DateTimeOffset or DateOnly to a DateTime. It then shapes the result by the binding's target
 * type: a DateTimeOffset, a DateTime, or otherwise text in the localizer's culture. Coming back,
 * picker values pass through as DateTime, and text is parsed in that same culture.
 */
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// A date as short date text of the current language (<see cref="Format"/> "d"), or, for a date
/// picker, as the DateTimeOffset it shows; back again from either.
/// </summary>
public class DateTimeToStringConverter : IValueConverter
{
    /// <summary>
    /// A string converter parameter overrides this format for one binding.
    /// </summary>
    public string Format { get; set; } = "d";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        DateTime? date = value switch
        {
            DateTime d => d,
            DateTimeOffset o => o.DateTime,
            DateOnly d => d.ToDateTime(TimeOnly.MinValue),
            _ => null
        };
        // A text target gets an empty string, so the box clears; other targets get null.
        if (date == null)
            return targetType == typeof(string) ? string.Empty : null;

        if (targetType == typeof(DateTimeOffset) || targetType == typeof(DateTimeOffset?))
            return new DateTimeOffset(date.Value);
        if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
            return date.Value;
        return date.Value.ToString(parameter as string ?? Format, LanguageLocalizer.Instance.Culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        switch (value)
        {
            case DateTimeOffset o:
                return o.DateTime;
            case DateTime d:
                return d;
            // Blank text clears the source to null.
            case string s when string.IsNullOrWhiteSpace(s):
                return null;
            // Parses with the localizer's culture, the same culture the forward direction formats
            // with, so the displayed text round-trips.
            case string s when DateTime.TryParse(s, LanguageLocalizer.Instance.Culture, DateTimeStyles.None, out var parsed):
                return parsed;
            case null:
                return null;
            default:
                // Text that does not parse returns DoNothing, so the source keeps its last value
                // while the user is still typing.
                return BindingOperations.DoNothing;
        }
    }
}
