using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// The text, in the current language, of the key given by the bound value (an enum value gives
/// its name), prefixed by the parameter if any (resources "Localize", "LocalizeUpper").
/// </summary>
public class LocalizeConverter : IValueConverter
{
    public bool UpperCase { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return string.Empty;
        var text = LanguageLocalizer.Instance[(parameter as string) + value];
        return UpperCase ? text.ToUpper(LanguageLocalizer.Instance.Culture) : text;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
