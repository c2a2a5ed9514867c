/*
 * Turns a bound name into at most two upper-case initials for display, using the shared Initials
 * helper; converting back is not supported.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>The initials of the first two words of a name, upper case ("Jean Dupont" → "JD").</summary>
public class AcronymsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Initials(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    /// <summary>
    /// Blank words are skipped and the rest split on spaces, so ("Jean Dupont") and ("Jean",
    /// "Dupont") both give "JD"; one word gives one letter, and a null or non-string bound value
    /// gives "".
    /// </summary>
    public static string Initials(params string[] words) =>
        string.Concat(words.Where(w => !string.IsNullOrWhiteSpace(w))
                .SelectMany(w => w.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Take(2)
                .Select(w => char.ToUpperInvariant(w[0])));
}
