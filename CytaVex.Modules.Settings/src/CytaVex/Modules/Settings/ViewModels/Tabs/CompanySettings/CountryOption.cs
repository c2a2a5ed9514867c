using CytaVex.Company;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

/// <summary>
/// How a country shows up in the combo box: its name in the given language.
/// </summary>
public sealed class CountryOption
{
    public CountryOption(SupportedCountry country, string language)
    {
        Country = country;
        Name = country.Name(language);
    }

    public SupportedCountry Country { get; }

    public string Code => Country.Code;

    public string Name { get; }

    /// <summary>
    /// Options are equal when their codes match, so a selection still matches after the country
    /// list is rebuilt.
    /// </summary>
    public override bool Equals(object obj) => obj is CountryOption other && other.Code == Code;

    public override int GetHashCode() => Code.GetHashCode();

    public override string ToString() => Name;
}
