using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// A number as editable text in the current language (no group separators, up to two decimals),
/// and typed text back to the number type of the source; text that is no number leaves the source
/// as it is.
/// </summary>
public class CulturedNumberConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IFormattable number ? number.ToString("0.##", LanguageLocalizer.Instance.Culture) : value?.ToString() ?? string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        NumberText.Parse(value?.ToString(), targetType, LanguageLocalizer.Instance.Culture);
}
