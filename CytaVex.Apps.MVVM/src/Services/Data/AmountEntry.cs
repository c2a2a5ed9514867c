using System.Globalization;
using CytaVex.Company;

namespace CytaVex.Apps.MVVM.Services.Data;

public enum AmountEntryStatus
{
    /// <summary>Nothing typed: the amount is left unset.</summary>
    Empty,
    Read,
    Unreadable,
    /// <summary>The amount was typed with a sign; amounts are entered as positive figures.</summary>
    HadSign,
    Negative = HadSign
}

/// <summary>
/// An amount as the user typed it: spaces between thousands, a decimal comma or point, and the
/// currency symbol are accepted; a sign or anything else makes it unusable.
/// </summary>
public sealed record AmountEntry(AmountEntryStatus Status, decimal? Value)
{
    public bool IsUsable => Status is AmountEntryStatus.Empty or AmountEntryStatus.Read;

    public static AmountEntry Read(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return new AmountEntry(AmountEntryStatus.Empty, null);

        var compact = new string(CurrencyFormat.Current.Strip(text)
            .Where(c => !char.IsWhiteSpace(c) && c != '\u202F').ToArray());
        if (compact.StartsWith('-') || compact.StartsWith('+'))
            return new AmountEntry(AmountEntryStatus.HadSign, null);

        // The last comma or point is the decimal separator; any other is a thousands separator.
        var separator = compact.LastIndexOfAny([',', '.']);
        var normalized = separator < 0
            ? compact
            : compact[..separator].Replace(",", "").Replace(".", "") + "." + compact[(separator + 1)..];

        return decimal.TryParse(normalized, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value)
            ? new AmountEntry(AmountEntryStatus.Read, value)
            : new AmountEntry(AmountEntryStatus.Unreadable, null);
    }
}
