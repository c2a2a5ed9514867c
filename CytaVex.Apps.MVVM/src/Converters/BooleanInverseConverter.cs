/*
 * Negates a bool in both directions. Anything that is not exactly true, including null or a
 * non-bool, becomes true.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>Not the bool, both ways.</summary>
public class BooleanInverseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
}
