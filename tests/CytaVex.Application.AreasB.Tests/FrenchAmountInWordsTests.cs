/*
 * Pins the words MoneyConverter.ConvertToText writes for an amount. Without a language argument it
 * writes French with dinars, and with "en" it writes English with dollars.
 */
using CytaVex.Formatting;

namespace CytaVex.Application.AreasB.Tests;

/// <summary>Amounts in words (receipts): French joins tens and units as French writes them.</summary>
public class FrenchAmountInWordsTests
{
    [Fact]
    public void French_amounts_read_as_French_writes_them()
    {
        // The cases cover French agreement: "et" joins un and onze only in 21 to 71, with no "et"
        // in 81. "vingts" and "cents" take the plural only when nothing follows them, "mille"
        // never changes and "millions" is plural. English is written without hyphens.
        Assert.Equal("soixante-quinze mille dinars", MoneyConverter.ConvertToText(75_000m));
        Assert.Equal("soixante et onze dinars", MoneyConverter.ConvertToText(71m));
        Assert.Equal("quatre-vingts dinars", MoneyConverter.ConvertToText(80m));
        Assert.Equal("quatre-vingt-dix-neuf dinars", MoneyConverter.ConvertToText(99m));
        Assert.Equal("vingt et un dinars", MoneyConverter.ConvertToText(21m));
        Assert.Equal("quatre-vingt-un dinars", MoneyConverter.ConvertToText(81m));
        Assert.Equal("quatre-vingt mille trente-deux dinars", MoneyConverter.ConvertToText(80_032m));
        Assert.Equal("mille deux cents dinars", MoneyConverter.ConvertToText(1_200m));
        Assert.Equal("deux cent mille trois cent un dinars", MoneyConverter.ConvertToText(200_301m));
        Assert.Equal("deux millions quatre-vingt mille dinars", MoneyConverter.ConvertToText(2_080_000m));
        Assert.Equal("one thousand two hundred dollars", MoneyConverter.ConvertToText(1_200m, "en"));
        Assert.Equal("seventy five dollars", MoneyConverter.ConvertToText(75m, "en"));
    }
}
