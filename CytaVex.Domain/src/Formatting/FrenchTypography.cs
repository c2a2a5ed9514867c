using System.Globalization;

namespace CytaVex.Formatting;

/// <summary>
/// French typography. Dates and numbers format against the <c>fr-DZ</c> culture,
/// so what remains is what the culture data does not say: the full-date shapes the site
/// writes by hand, and the narrow no-break space French puts before a <c>%</c> behind its
/// number. Every surface formats through <em>here</em> — nothing writes those rules anew.
/// </summary>
public static class FrenchTypography
{
    /// <summary>The space French places between a number and <c>%</c>.</summary>
    public const string NarrowNoBreakSpace = "\u202F";

    /// <summary><c>fr-DZ</c> — Algeria's cash convention: space separators, decimal comma.</summary>
    public static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-DZ");

    /// <summary><c>fr-FR</c> — ISO-week numbering.</summary>
    public static readonly CultureInfo IsoWeeks = CultureInfo.GetCultureInfo("fr-FR");

    /// <summary><c>75 %</c> — grouped, with a narrow no-break space before the sign in French.</summary>
    public static string Percent(decimal value, CultureInfo? culture = null, int decimals = 0)
    {
        var resolved = culture ?? French;
        // Example with decimals 0: 75m gives "75" followed by U+202F and "%"; a non-French culture
        // gives "75%".
        return value.ToString("N" + decimals, resolved) + PercentSeparator(resolved) + "%";
    }

    /// <summary><c>50 %</c> — up to two decimals, trailing zeros dropped.</summary>
    public static string PercentCompact(decimal value, CultureInfo? culture = null)
        => PercentAfter(value.ToString("0.##", culture ?? French), culture);

    /// <summary><c>50 %</c> after an already-formatted number.</summary>
    public static string PercentAfter(string formatted, CultureInfo? culture = null)
        => formatted + PercentSeparator(culture ?? French) + "%";

    // No-break before the sign in French — the grouping space is already fr-DZ's
    // NO-BREAK SPACE, so only the narrow one is added here.
    private static string PercentSeparator(CultureInfo culture)
        => culture.TwoLetterISOLanguageName == "fr" ? NarrowNoBreakSpace : string.Empty;

    /// <summary><c>1er janvier 2025</c> — the first of the month as an ordinal in French, <c>1er</c> only.</summary>
    public static string LongDate(DateTime date, CultureInfo? culture = null)
        => date.Day == 1 && (culture ?? French).TwoLetterISOLanguageName == "fr"
            ? date.ToString("'1er' MMMM yyyy", culture ?? French)
            : date.ToString("d MMMM yyyy", culture ?? French);

    /// <summary><c>janvier 2025</c> — figure captions.</summary>
    public static string LongMonth(DateTime date, CultureInfo? culture = null)
        => date.ToString("MMMM yyyy", culture ?? French);

    /// <summary><c>dd/MM/yyyy</c> — dossier columns.</summary>
    public static string ShortDate(this DateTime date) => date.ToString("dd/MM/yyyy", French);

    /// <summary>
    /// A null date yields the fallback, which is empty by default, so table cells stay blank.
    /// </summary>
    public static string ShortDate(DateTime? date, string fallback = "")
        => date is { } value ? ShortDate(value) : fallback;
}
