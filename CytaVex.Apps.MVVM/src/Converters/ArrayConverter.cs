using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>The values of a multi-binding as one array (e.g. a command parameter of several values).</summary>
public class ArrayConverter : IMultiValueConverter
{
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture) => values.ToArray();
}
