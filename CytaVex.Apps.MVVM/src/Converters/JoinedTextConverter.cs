using System.Collections;
using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>The items of a list as one text, separated by ", " or the parameter (resource "JoinedText").</summary>
public class JoinedTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IEnumerable items and not string
            ? string.Join(parameter as string ?? ", ", items.Cast<object>().Where(i => i != null))
            : value?.ToString() ?? string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
