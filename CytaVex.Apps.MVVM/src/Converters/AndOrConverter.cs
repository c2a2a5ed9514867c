using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>All bound bools true (parameter "AND", the default) or any true ("OR").</summary>
public class AndOrConverter : IMultiValueConverter
{
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture) =>
        string.Equals(parameter as string, "OR", StringComparison.OrdinalIgnoreCase)
            ? values.Any(v => v is true)
            : values.All(v => v is true);
}
