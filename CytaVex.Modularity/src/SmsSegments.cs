namespace CytaVex.Modularity;

/// <summary>
/// How many SMS segments a text takes: the GSM 7-bit alphabet when every
/// character fits it, the Unicode limits otherwise.
/// </summary>
public static class SmsSegments
{
    /// <summary>
    /// Per-segment capacities, counted in septets for GSM and in UTF-16 code units otherwise.
    /// Chained segments hold less because each carries a concatenation header.
    /// </summary>
    public const int Single = 160;
    public const int Chained = 153;
    public const int UnicodeSingle = 70;
    public const int UnicodeChained = 67;

    private const string Gsm = "@£$¥èéùìòÇ\nØø\rÅåÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüàΔΦΓΛΩΠΨΣΘΞ_";

    /// <summary>Characters that take two septets (escape plus the character).</summary>
    private const string GsmExtended = "^{}\\[~]|€\f";

    /// <summary>Whether every character of the text fits the GSM alphabet.</summary>
    public static bool IsGsm(string? text) => text is null || text.All(IsGsmCharacter);

    private static bool IsGsmCharacter(char character) =>
        Gsm.Contains(character, StringComparison.Ordinal) || GsmExtended.Contains(character, StringComparison.Ordinal);

    /// <summary>The number of units the text occupies in its encoding.</summary>
    public static int Cost(string? text)
    {
        if (text is null) return 0;
        // Outside GSM every UTF-16 char counts one, so a surrogate pair counts two.
        if (!IsGsm(text)) return text.Length;
        // Extended characters cost two septets each, so "€5" costs 3.
        return text.Sum(character => GsmExtended.Contains(character, StringComparison.Ordinal) ? 2 : 1);
    }

    /// <summary>The number of segments the text is sent as; 0 for an empty text.</summary>
    public static int Count(string? text)
    {
        if (string.IsNullOrEmpty(text)) return 0;

        var gsm = IsGsm(text);
        var cost = Cost(text);
        var single = gsm ? Single : UnicodeSingle;
        var chained = gsm ? Chained : UnicodeChained;

        // A cost exactly at the limit still fits one segment. Beyond it, the cost is divided by
        // the chained size, rounding up. For example, 161 septets gives 2 segments, and 71 Unicode
        // units gives 2.
        if (cost <= single) return 1;
        return (cost + chained - 1) / chained;
    }
}
