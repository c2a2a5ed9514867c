/*
 * Formats numbers as "N2" text in the localizer's culture, ignoring the binding's culture. Edited
 * text goes back through NumberText.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>An amount with two decimals and group separators ("N2") in the current language.</summary>
public class CurrencyConverter : IValueConverter
{
    /// <summary>
    /// Virtual, so a subclass can format and parse in another culture.
    /// </summary>
    protected virtual CultureInfo Culture => LanguageLocalizer.Instance.Culture;

    /// <summary>
    /// In a culture using "," for groups and "." for decimals, 1234.5 shows as "1,234.50". Only the
    /// five listed numeric types are formatted this way; a short or byte falls through to plain
    /// ToString.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value switch
        {
            null => string.Empty,
            IFormattable number when value is decimal or double or float or int or long => number.ToString("N2", Culture),
            _ => value.ToString()
        };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        NumberText.Parse(value as string, targetType, Culture);
}
