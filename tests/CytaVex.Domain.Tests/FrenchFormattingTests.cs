/*
 * Pins French typography and currency output: spacing before the percent sign, an ordinal first of
 * the month, short dates, money with its symbol placement and sign, and stripping the symbol. It
 * also covers the process-wide application currency format, with its clamping and reset.
 */
using CytaVex.Company;
using CytaVex.Formatting;

namespace CytaVex.Domain.Tests;

public class FrenchFormattingTests
{
    [Fact]
    public void Percent_puts_a_narrow_no_break_space_before_the_sign_in_French_only()
    {
        Assert.Equal("75\u202F%", FrenchTypography.Percent(75m));
        // 12.50 is written compactly as 12,5: the trailing zero drops and the decimal comma is
        // used.
        Assert.Equal("12,5\u202F%", FrenchTypography.PercentCompact(12.50m));
        Assert.Equal("75%", FrenchTypography.Percent(75m, System.Globalization.CultureInfo.InvariantCulture));
    }

    [Fact]
    public void LongDate_writes_the_first_of_the_month_as_an_ordinal()
    {
        Assert.Equal("1er janvier 2025", FrenchTypography.LongDate(new DateTime(2025, 1, 1)));
        Assert.Equal("2 janvier 2025", FrenchTypography.LongDate(new DateTime(2025, 1, 2)));
        Assert.Equal("", FrenchTypography.ShortDate(null));
        Assert.Equal("09/03/2026", FrenchTypography.ShortDate(new DateTime(2026, 3, 9)));
    }

    [Fact]
    public void Money_is_written_with_the_symbol_after_or_before_and_the_sign_ahead()
    {
        var dinar = CurrencyFormat.Default;
        var euro = new CurrencyFormat("€", true, 2);
        var french = FrenchTypography.French;
        // The group separator is read from the culture, so the assertions hold whatever character
        // the runtime gives French.
        var group = french.NumberFormat.NumberGroupSeparator;

        Assert.Equal($"1{group}234,50\u00A0DA", dinar.Write(1234.5m, french));
        Assert.Equal($"-1{group}234,50\u00A0DA", dinar.Write(-1234.5m, french));
        // With the symbol first, the minus still leads, ahead of the symbol.
        Assert.Equal($"-€\u00A01{group}234,50", euro.Write(-1234.5m, french));
        Assert.Equal($"1{group}235\u00A0DA", dinar.Write(1234.5m, french, decimals: 0));
        Assert.Equal($"1 234,50", dinar.Strip($"1\u00A0234,50\u00A0DA"));
    }

    [Fact]
    public void The_application_format_clamps_decimals_and_falls_back_to_the_dinar()
    {
        try
        {
            // A blank symbol falls back to DA and six decimals are clamped to four. The finally
            // block restores the default so that later tests see the normal global format.
            CurrencyFormat.Use("  ", symbolFirst: true, decimals: 6);
            Assert.Equal(new CurrencyFormat("DA", true, 4), CurrencyFormat.Current);
        }
        finally
        {
            CurrencyFormat.Reset();
        }
        Assert.Equal(CurrencyFormat.Default, CurrencyFormat.Current);
    }
}
