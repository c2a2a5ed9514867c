#pragma warning disable

using System;
using System.Collections.Generic;

namespace CytaVex.Geography;

/// <summary>
/// Reference country record with French and English names and its cities.
/// </summary>
public sealed record GeoCountry(
    string Code,
    string NameFr,
    string NameEn,
    IReadOnlyList<string> Cities)
{
    /// <summary>
    /// Only "en", in any case, gives English; null, "en-GB" or anything else falls back to French.
    /// </summary>
    public string Name(string language) =>
        string.Equals(language, "en", StringComparison.OrdinalIgnoreCase) ? NameEn : NameFr;
}

/// <summary>
/// Reference city record, linked to its country.
/// </summary>
public sealed record GeoCity(
    string Name,
    GeoCountry Country)
{
    /// <summary>
    /// Only the country part follows the language; the city name stays as stored.
    /// </summary>
    public string Qualified(string language) => Name + ", " + Country.Name(language);
}
