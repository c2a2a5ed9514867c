using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>
/// True when the value equals the parameter (an enum value may be given by its name); a radio
/// button bound through it writes the parameter back when checked.
/// </summary>
public class EqualityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        AreEqual(value, parameter);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not true)
            return BindingOperations.DoNothing;
        var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
        return type.IsEnum && parameter is string name ? Enum.Parse(type, name) : parameter;
    }

    internal static bool AreEqual(object value, object parameter)
    {
        if (Equals(value, parameter))
            return true;
        if (value is Enum && parameter is string name)
            return string.Equals(value.ToString(), name, StringComparison.Ordinal);
        return value != null && parameter != null && string.Equals(value.ToString(), parameter.ToString(), StringComparison.Ordinal);
    }
}
