/*
 * One-way converter that joins category names for display.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using CytaVex.Suppliers;

namespace CytaVex.Apps.Module.Suppliers.Converters;

/// <summary>A supplier's categories as one comma-separated line of names.</summary>
public class CategoriesToFormattedStringConverter : IValueConverter
{
    /// <summary>
    /// For categories named Steel and Wood this gives "Steel, Wood". Null or any non-category value
    /// gives an empty string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IEnumerable<Category> categories ? string.Join(", ", categories.Select(c => c.Name)) : string.Empty;

    /// <summary>
    /// Only one-way binding is supported: converting back always throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
