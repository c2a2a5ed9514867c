using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>The color of a solid brush, and a brush of a color back.</summary>
public class SolidColorBrushToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is ISolidColorBrush brush ? brush.Color : Colors.Transparent;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is Color color ? new SolidColorBrush(color) : null;
}
