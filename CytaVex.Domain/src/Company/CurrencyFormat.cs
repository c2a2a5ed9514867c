using System;
using System.Globalization;

namespace CytaVex.Company;

/// <summary>
/// Le format d'écriture de l'argent dans un pays : sigle, place du sigle
/// et nombre de décimales. Valeur immuable.
/// </summary>
public sealed record CurrencyFormat(string Symbol, bool SymbolFirst, int Decimals)
{
    // Le défaut : le dinar algérien, sigle après le montant — « 1 234,00 DA ».
    public static readonly CurrencyFormat Default = new("DA", false, 2);

    // L'espace insécable.
    public const string Nbsp = "\u00A0";

    // Le format de l'application ; initialisé au repli `Default`.
    private static CurrencyFormat _current = Default;

    /// <summary>
    /// Le format courant. Il reste `Default` tant qu'aucun format n'est
    /// déclaré ; une valeur nulle ramène au repli `Default`.
    /// </summary>
    public static CurrencyFormat Current
    {
        get => _current;
        // A null value never reaches the field.
        private set => _current = value ?? Default;
    }

    /// <summary>
    /// Déclare le format de l'application. Un sigle vide reprend celui du
    /// repli ; les décimales sont bornées entre 0 et 4.
    /// </summary>
    public static void Use(string symbol, bool symbolFirst, int decimals)
    {
        // Decimals outside 0 to 4 are clamped, so 6 gives 4 and -1 gives 0; the new format
        // replaces the shared one for every caller.
        Current = new CurrencyFormat(
            string.IsNullOrWhiteSpace(symbol) ? Default.Symbol : symbol.Trim(),
            symbolFirst,
            Math.Clamp(decimals, 0, 4));
    }

    /// <summary>Remet le format courant au repli `Default`.</summary>
    public static void Reset() => Current = Default;

    /// <summary>La forme pure : un nombre, les décimales de ce format, le sigle.</summary>
    public string Write(decimal value, CultureInfo culture, int? decimals = null) =>
        Around(value.ToString("N" + (decimals ?? Decimals), culture));

    /// <summary>L'ordonnance autour : le sigle devant ou derrière le nombre.</summary>
    public string Around(string formatted)
    {
        if (!SymbolFirst)
        {
            // With the symbol last, the sign stays where the culture put it, as in "-1 234,00 DA".
            return formatted + Nbsp + Symbol;
        }

        // Only a leading minus is moved: with "DA" first, "-1 234,00" becomes "-DA 1 234,00",
        // keeping the sign ahead of the symbol.
        bool negative = formatted.StartsWith('-');
        return (negative ? "-" : string.Empty) + Symbol + Nbsp
            + (negative ? formatted[1..] : formatted);
    }

    /// <summary>
    /// L'opération inverse : retire le sigle et remplace l'espace insécable
    /// par une espace simple.
    /// </summary>
    public string Strip(string input) =>
        string.IsNullOrEmpty(input)
            ? input
            : input.Replace(Symbol, string.Empty).Replace(Nbsp, " ").Trim();
}
