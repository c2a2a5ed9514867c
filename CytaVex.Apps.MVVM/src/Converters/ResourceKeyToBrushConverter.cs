using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// The theme brush a resource key names (resource "KeyToBrush"), in the theme now in use, so view
/// models can choose colours by key (ChipPalette); an unknown key gives no brush.
/// </summary>
public class ResourceKeyToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var app = Application.Current;
        if (value is not string key || app == null)
            return null;
        return app.TryFindResource(key, app.ActualThemeVariant, out var resource)
            ? resource switch
            {
                IBrush brush => brush,
                Color color => new SolidColorBrush(color),
                _ => null
            }
            : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
