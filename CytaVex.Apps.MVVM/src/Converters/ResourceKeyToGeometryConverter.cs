using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// The icon geometry a resource key names (resource "KeyToGeometry"), so view models can choose
/// icons by key; an unknown key gives no geometry.
/// </summary>
public class ResourceKeyToGeometryConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var app = Application.Current;
        if (value is not string key || app == null)
            return null;
        return app.TryFindResource(key, app.ActualThemeVariant, out var resource) ? resource as Geometry : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
