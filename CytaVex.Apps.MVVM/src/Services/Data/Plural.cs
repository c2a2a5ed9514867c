using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Counted phrases from a pair of language keys, one for the singular and one for the plural,
/// each holding <c>{0}</c> for the count: "CountNightOne" = "{0} night", "CountNightMany" = "{0} nights".
/// </summary>
public static class Plural
{
    /// <summary>
    /// The phrase for <paramref name="count"/>. French takes the singular for 0 and 1, English only
    /// for 1; a negative count reads as its size.
    /// </summary>
    public static string Format(int count, string oneKey, string manyKey)
    {
        var localizer = LanguageLocalizer.Instance;
        var size = Math.Abs(count);
        var singular = localizer.Language == "fr" ? size <= 1 : size == 1;
        return string.Format(localizer.Culture, localizer[singular ? oneKey : manyKey], count);
    }

    /// <summary>
    /// The phrase for <paramref name="count"/> starting with a capital, to stand as a sentence.
    /// </summary>
    public static string Sentence(this int count, string oneKey, string manyKey)
    {
        var text = Format(count, oneKey, manyKey);
        return text.Length == 0 ? text : char.ToUpper(text[0], LanguageLocalizer.Instance.Culture) + text[1..];
    }
}
