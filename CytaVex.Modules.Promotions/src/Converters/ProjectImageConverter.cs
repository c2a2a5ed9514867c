using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Modules.Promotions.Converters;

/// <summary>
/// Turns a project id into the picture of its card. Projects keep no picture of their own in the
/// database, so no image is given and the card shows its building icon.
/// </summary>
public class ProjectImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
