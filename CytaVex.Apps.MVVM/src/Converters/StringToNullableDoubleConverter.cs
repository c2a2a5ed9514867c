/*
 * Shows a double with at most two decimals and no trailing zeros, in the localizer's culture:
 * 3.456 shows as "3.46" and 3.5 as "3.5". Anything else shows as empty text. Going back,
 * NumberText parses to double?, so blank text becomes null.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>A double? edited as text: empty text is null.</summary>
public class StringToNullableDoubleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is double number ? number.ToString("0.##", LanguageLocalizer.Instance.Culture) : string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        NumberText.Parse(value?.ToString(), typeof(double?), LanguageLocalizer.Instance.Culture);
}
