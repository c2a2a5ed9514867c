/*
 * Checks Money against the static CurrencyFormat and Plural against LanguageLocalizer. Money.Exact
 * keeps two decimals while Money.Format rounds to a whole unit, both with comma decimals, the
 * French group separator and a non-breaking space beside the symbol. Plural picks the singular or
 * plural key by the rule of the loaded language.
 */
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Company;
using CytaVex.Formatting;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// Amounts follow the company's currency format; counted phrases follow each language's plural.
/// </summary>
public class FormattingTests
{
    /// <summary>
    /// The group separator is read from the French number format rather than written out, so the
    /// tests follow whatever character that format uses.
    /// </summary>
    private static readonly string Group = FrenchTypography.French.NumberFormat.NumberGroupSeparator;

    [Fact]
    public void Amounts_are_written_in_the_company_currency_rounded_or_exact()
    {
        try
        {
            // After Reset the symbol DA follows the amount. 1,234.5 formats as 1,235 when rounded,
            // so the midpoint is not rounded to even.
            CurrencyFormat.Reset();
            Assert.Equal($"1{Group}234,50\u00A0DA", Money.Exact(1234.5m));
            Assert.Equal($"1{Group}235\u00A0DA", Money.Format(1234.5m));

            // With these arguments the euro sign comes first, after the minus sign, still with two
            // decimals. Reset runs again in finally because the format is static.
            CurrencyFormat.Use("€", true, 2);
            Assert.Equal($"-€\u00A01{Group}234,50", Money.Exact(-1234.5m));
        }
        finally
        {
            CurrencyFormat.Reset();
        }
    }

    [AvaloniaFact]
    public void French_takes_the_singular_for_zero_and_one_English_only_for_one()
    {
        var localizer = LanguageLocalizer.Instance;
        try
        {
            localizer.LoadLanguage("en");
            Assert.Equal("1 night", Plural.Format(1, "CountNightOne", "CountNightMany"));
            Assert.Equal("0 nights", Plural.Format(0, "CountNightOne", "CountNightMany"));

            localizer.LoadLanguage("fr");
            Assert.Equal("0 nuit", Plural.Format(0, "CountNightOne", "CountNightMany"));
            Assert.Equal("2 nuits", Plural.Format(2, "CountNightOne", "CountNightMany"));
            // Sentence places the count inside the translated phrase.
            Assert.Equal("Expirée depuis 3 jours", Plural.Sentence(3, "WarrantyExpiredSinceOne", "WarrantyExpiredSinceMany"));
        }
        finally
        {
            localizer.LoadLanguage("en");
        }
    }
}
