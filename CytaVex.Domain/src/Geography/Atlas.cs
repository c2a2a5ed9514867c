using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace CytaVex.Geography;

/// <summary>
/// The geographical reference for the area's countries and cities.
///
/// The dataset is embedded in the assembly this class is compiled into, as
/// <c>CytaVex.Geography.Geography.json</c>, and is read once, on first use.
///
/// <para>The catalogue is fixed for this area, so it needs neither a table nor a CLI command.
/// To extend it — a country, a city — edit the dataset and rebuild. Each country carries
/// its code, its French name and its English name.</para>
/// </summary>
public static class Atlas
{
    private const string ResourceName = "CytaVex.Geography.Geography.json";

    /// <summary>
    /// Culture-aware, case-insensitive French collation, so accented names sort beside their plain
    /// letters rather than after "z" as an ordinal sort would put them.
    /// </summary>
    private static readonly StringComparer FrenchOrder =
        StringComparer.Create(CultureInfo.GetCultureInfo("fr-FR"), ignoreCase: true);

    /// <summary>Orders the area's countries — Algeria, then France, then the rest, alphabetical.</summary>
    private static int PriorityOf(string code) => code switch
    {
        "DZ" => 0,
        "FR" => 1,
        _ => 2,
    };

    /// <summary>
    /// Lazy keeps the embedded resource unread until first use; a failure to load throws on every
    /// later access, not just the first.
    /// </summary>
    private static readonly Lazy<GeoCountry[]> Dataset = new(Load);
    /// <summary>
    /// Cities flattened across every country, ordered by country priority first and then by French
    /// name, so Algerian cities lead.
    /// </summary>
    private static readonly Lazy<GeoCity[]> AllCitiesCache = new(() =>
        Dataset.Value
               .SelectMany(country => country.Cities.Select(city => new GeoCity(city, country)))
               .OrderBy(city => PriorityOf(city.Country.Code))
               .ThenBy(city => city.Name, FrenchOrder)
               .ToArray());
    /// <summary>
    /// Lookup from every normalised spelling (code, French name, English name, legacy spelling) to
    /// its country.
    /// </summary>
    private static readonly Lazy<Dictionary<string, GeoCountry>> ByName = new(() =>
    {
        // Ordinal is enough here because every key has already been normalised.
        var map = new Dictionary<string, GeoCountry>(StringComparer.Ordinal);
        foreach (var country in Dataset.Value)
            foreach (var spelling in new[] { country.Code, country.NameFr, country.NameEn })
                map.TryAdd(Normalize(spelling), country);
        foreach (var (spelling, code) in LegacySpellings)
        {
            // A legacy spelling whose code is absent from the dataset is skipped silently.
            var country = FindByCode(code);
            if (country is not null) map.TryAdd(Normalize(spelling), country);
        }
        return map;
    });

    /// <summary>
    /// Countries reachable by a spelling other than their own. Read with
    /// <see cref="FindCountry"/>.
    /// </summary>
    private static readonly (string Spelling, string Code)[] LegacySpellings =
    [
        ("Lybie", "LY"),
        ("Mourtanie", "MR"),
        ("Egypte", "EG"),
        ("République Tchèque", "CZ"),
        ("Republique Tcheque", "CZ"),
    ];

    public static IReadOnlyList<GeoCountry> Countries => Dataset.Value;
    public static IReadOnlyList<GeoCity> AllCities => AllCitiesCache.Value;

    /// <summary>Algeria — the default country.</summary>
    public static GeoCountry DefaultCountry => FindByCode("DZ") ?? Dataset.Value[0];

    /// <summary>
    /// Blank input gives null without touching the map, and any casing, accenting or spacing of a
    /// known spelling resolves.
    /// </summary>
    public static GeoCountry? FindCountry(string? codeOrName) =>
        string.IsNullOrWhiteSpace(codeOrName) ? null : ByName.Value.GetValueOrDefault(Normalize(codeOrName));

    /// <summary>A country's cities, alphabetical in French; empty for an unknown country.</summary>
    public static IReadOnlyList<GeoCity> CitiesOf(string? countryCodeOrName)
    {
        var country = FindCountry(countryCodeOrName);
        return country is null
            ? Array.Empty<GeoCity>()
            : country.Cities.Select(city => new GeoCity(city, country)).ToArray();
    }

    /// <summary>
    /// The country owning a city — <c>null</c> when the name matches none, or more than one, so a
    /// caller never pins a country on a guess.
    /// </summary>
    public static GeoCountry? CountryOfCity(string? cityName)
    {
        if (string.IsNullOrWhiteSpace(cityName)) return null;

        var key = Normalize(cityName);
        GeoCountry? found = null;
        foreach (var city in AllCitiesCache.Value)
        {
            // Each city name is normalised again on every call, so the scan costs one
            // normalisation per city.
            if (Normalize(city.Name) != key) continue;
            // Two countries sharing a city name make the answer null; the same name repeated
            // within one country still resolves.
            if (found is not null && found.Code != city.Country.Code) return null;   // ambiguous
            found = city.Country;
        }
        return found;
    }

    /// <summary>
    /// Countries matching a query, <paramref name="language"/> being <c>fr</c> or <c>en</c>;
    /// every country when the query is blank.
    /// </summary>
    public static IReadOnlyList<GeoCountry> SearchCountries(string? query, string language, int take)
    {
        var key = Normalize(query ?? string.Empty);
        // A blank query returns the first countries in dataset order: Algeria, France, then the
        // rest alphabetically.
        if (key.Length == 0) return Dataset.Value.Take(take).ToArray();

        // Matches against the display name in the requested language and also against both names
        // and the code, so "dz" or an English name still finds Algeria from a French query.
        return Dataset.Value
            .Select(country => new
            {
                Country = country,
                Rank = RankOf(Normalize(country.Name(language)), key,
                    Normalize(country.NameFr), Normalize(country.NameEn), Normalize(country.Code)),
            })
            .Where(match => match.Rank >= 0)
            .OrderBy(match => match.Rank)
            .Take(take)
            .Select(match => match.Country)
            .ToArray();
    }

    /// <summary>City matching within one country, or across every country when the code is blank.</summary>
    public static IReadOnlyList<GeoCity> SearchCities(string? query, string? countryCodeOrName, int take)
    {
        var pool = string.IsNullOrWhiteSpace(countryCodeOrName)
            ? (IEnumerable<GeoCity>)AllCitiesCache.Value
            : CitiesOf(countryCodeOrName);
        // Materialised once so the blank-query and ranked paths share the same pool.
        var cities = pool.ToArray();
        var key = Normalize(query ?? string.Empty);
        if (key.Length == 0) return cities.Take(take).ToArray();

        return cities
            .Select(city => new { City = city, Rank = RankOf(Normalize(city.Name), key) })
            .Where(match => match.Rank >= 0)
            .OrderBy(match => match.Rank)
            .Take(take)
            .Select(match => match.City)
            .ToArray();
    }

    /// <summary>
    /// Best rank over a set of spellings — prefix beats mid-string, <c>-1</c> none.
    /// </summary>
    private static int RankOf(string candidate, string key, params string[] alternates)
    {
        var best = RankOne(candidate, key);
        foreach (var alternate in alternates)
        {
            var rank = RankOne(alternate, key);
            // The lowest non-negative rank wins; -1 only when no spelling matches at all.
            if (rank >= 0 && (best < 0 || rank < best)) best = rank;
        }
        return best;
    }

    private static int RankOne(string candidate, string key)
    {
        // Both strings are expected to be normalised already, which is why ordinal comparison is
        // used.
        if (candidate.StartsWith(key, StringComparison.Ordinal)) return 0;
        return candidate.Contains(key, StringComparison.Ordinal) ? 1 : -1;
    }

    /// <summary>
    /// Accent- and case-insensitive key: <c>Île-de-France</c> and <c>ile de france</c>
    /// name the same place, and a query typed without an accent must still find it.
    /// </summary>
    public static string Normalize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;

        // Lower-casing comes before FormD so that combining marks split off as separate characters
        // and can then be dropped.
        var decomposed = text.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(decomposed.Length);
        // Starting as true means leading punctuation never produces a leading space.
        var lastWasSpace = true;   // swallow a leading noise run
        foreach (var character in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(character) == UnicodeCategory.NonSpacingMark)
                continue;                                       // "é" → "e"
            // Anything that is neither a letter nor a digit (hyphen, apostrophe, space) acts as a
            // separator. Example: "Île-de-France" becomes "ile de france".
            if (char.IsLetterOrDigit(character))
            {
                builder.Append(character);
                lastWasSpace = false;
            }
            else if (!lastWasSpace)
            {
                builder.Append(' ');                            // separators collapse
                lastWasSpace = true;
            }
        }
        // TrimEnd drops the one trailing space a final separator leaves, and FormC recomposes
        // whatever letters remain.
        return builder.ToString().TrimEnd().Normalize(NormalizationForm.FormC);
    }

    private static GeoCountry? FindByCode(string code) =>
        Dataset.Value.FirstOrDefault(country => string.Equals(country.Code, code, StringComparison.OrdinalIgnoreCase));

    // ─── Loading ────────────────────────────────────────────────────────────

    /// <summary>
    /// The embedded copy — the geography ships in the assembly.
    /// </summary>
    private static GeoCountry[] Load()
    {
        var assembly = typeof(Atlas).Assembly;
        // A missing resource, usually a renamed file or namespace, fails loudly rather than
        // yielding an empty catalogue.
        using var stream = assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException(
                $"The geography dataset ({ResourceName}) is not embedded in {assembly.GetName().Name}.");
        using var document = JsonDocument.Parse(stream);
        return document.RootElement.GetProperty("countries")
            .EnumerateArray()
            .Select(element => new GeoCountry(
                element.GetProperty("code").GetString()!,
                element.GetProperty("fr").GetString()!,
                element.GetProperty("en").GetString()!,
                element.GetProperty("cities").EnumerateArray()
                    .Select(city => city.GetString()!)
                    .OrderBy(city => city, FrenchOrder)
                    .ToArray()))
            .OrderBy(country => PriorityOf(country.Code))
            .ThenBy(country => country.NameFr, FrenchOrder)
            .ToArray();
    }
}
