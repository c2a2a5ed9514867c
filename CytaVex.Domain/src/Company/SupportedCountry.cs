using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Company;

/// <summary>
/// Un pays pris en charge : son code, ses noms, et le format d'écriture de
/// l'argent qui s'y applique — le format national. Valeur immuable, comme
/// <see cref="CurrencyFormat"/>.
/// </summary>
public sealed record SupportedCountry(string Code, string NameFr, string NameEn, CurrencyFormat Currency)
{
    /// <summary>
    /// This must stay declared before All, because static fields initialize in text order and All
    /// would otherwise hold a null entry.
    /// </summary>
    public static readonly SupportedCountry Algeria =
        new("DZ", "Algérie", "Algeria", CurrencyFormat.Default);

    /// <summary>
    /// Find searches only this list, so FromCode maps any country missing here to Algeria.
    /// </summary>
    public static IReadOnlyList<SupportedCountry> All { get; } = [Algeria];

    /// <summary>
    /// Le pays pris en charge pour ce code — null pour un code hors des
    /// pays pris en charge. Comparaison ordinale, insensible à la casse.
    /// </summary>
    public static SupportedCountry? Find(string code) =>
        string.IsNullOrWhiteSpace(code)
            ? null
            : All.FirstOrDefault(c => string.Equals(c.Code, code.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Le pays pour ce code, ou <see cref="Default"/> pour un code hors des
    /// pays pris en charge.
    /// </summary>
    public static SupportedCountry FromCode(string code) => Find(code) ?? Default;

    /// <summary>Le pays par défaut : l'Algérie.</summary>
    public static SupportedCountry Default => Algeria;

    /// <summary>Le nom du pays dans la langue demandée.</summary>
    public string Name(string language) =>
        string.Equals(language, "en", StringComparison.OrdinalIgnoreCase) ? NameEn : NameFr;
}
