using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>A number as text with group separators ("N0" unless the parameter names a format), and back.</summary>
public class NumberToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IFormattable number ? number.ToString(parameter as string ?? "N0", LanguageLocalizer.Instance.Culture) : value?.ToString() ?? string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        NumberText.Parse(value?.ToString(), targetType, LanguageLocalizer.Instance.Culture);
}
