using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// True when the value is not null (resource "IsNotNullToBoolConverter"), or, with
/// <see cref="IsTrueWhenNull"/>, when it is null ("IsNullToBoolConverter").
/// </summary>
public class NullToBoolConverter : IValueConverter
{
    public bool IsTrueWhenNull { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (value == null) == IsTrueWhenNull;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
