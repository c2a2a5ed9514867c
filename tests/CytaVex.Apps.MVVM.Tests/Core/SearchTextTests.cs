using CytaVex.Apps.MVVM.Helpers;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// The search boxes find a text by a part of it, whatever its case and accents; an empty box finds everything.
/// </summary>
public sealed class SearchTextTests
{
    [Theory]
    [InlineData("Échéancier des paiements", "echeancier")]
    [InlineData("echeancier", "ÉCHÉANCIER")]
    [InlineData("Factures fournisseurs", "  fourn ")]
    [InlineData("Clients", "")]
    [InlineData(null, null)]
    public void A_text_holding_what_was_typed_matches(string text, string typed)
        => Assert.True(SearchText.Matches(text, typed));

    [Theory]
    [InlineData("Clients", "fournisseurs")]
    [InlineData(null, "clients")]
    [InlineData("Devis", "devis signés")]
    public void A_text_without_what_was_typed_does_not_match(string text, string typed)
        => Assert.False(SearchText.Matches(text, typed));
}
