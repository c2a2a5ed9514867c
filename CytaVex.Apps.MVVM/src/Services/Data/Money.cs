using CytaVex.Company;
using CytaVex.Formatting;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Amounts as the screens write them, in the company's currency format (<see cref="CurrencyFormat.Current"/>)
/// and French number typography.
/// </summary>
public static class Money
{
    /// <summary>
    /// Rounded to whole units, for figures read at a glance: "1 234 DA".
    /// </summary>
    public static string Format(decimal amount) =>
        CurrencyFormat.Current.Write(amount, FrenchTypography.French, 0);

    /// <summary>
    /// With the currency's decimals, for amounts that must add up: "1 234,50 DA".
    /// </summary>
    public static string Exact(decimal amount) =>
        CurrencyFormat.Current.Write(amount, FrenchTypography.French);
}
