/*
 * Shared by the number converters to turn edited text into the source's numeric type. The text is
 * stripped of grouping and spaces, then parsed as a decimal, first in the given culture and then
 * in the invariant culture. The result is converted to the target type, or returned as text for
 * string or object targets.
 */
using System.Globalization;
using Avalonia.Data;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>Reads typed number text back into the number type a binding's source wants.</summary>
internal static class NumberText
{
    public static object Parse(string text, Type targetType, CultureInfo culture)
    {
        var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
        // Blank text gives null for a nullable or reference target, otherwise the type's default,
        // such as 0 for int.
        if (string.IsNullOrWhiteSpace(text))
            return Nullable.GetUnderlyingType(targetType) != null || !type.IsValueType ? null : Activator.CreateInstance(type);

        // With "," as the group separator, " 1,234.5 " becomes "1234.5". Non-breaking and ordinary
        // spaces are removed too.
        text = text.Trim().Replace(culture.NumberFormat.NumberGroupSeparator, string.Empty).Replace('\u00A0', ' ').Replace(" ", string.Empty);
        if (!decimal.TryParse(text, NumberStyles.Number, culture, out var number)
            && !decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            return BindingOperations.DoNothing;

        if (type == typeof(string) || type == typeof(object))
            return number.ToString(culture);
        // Convert.ChangeType to an integer type rounds to the nearest even number, so 2.5 becomes
        // 2. A number outside the target's range throws.
        return System.Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
    }
}
