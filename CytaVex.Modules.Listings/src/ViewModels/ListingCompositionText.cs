using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Formate la composition d'un logement : la surface, puis le nombre de pièces
/// de chaque type, pluralisé.
/// </summary>
public static class ListingCompositionText
{
    private const string Separator = " · ";

    /// <param name="listingSize">Surface du logement en m² ; ignorée si absente ou nulle.</param>
    public static string Of(IEnumerable<ListingPieceDto> pieces, double? listingSize)
    {
        List<string> parts = new();

        // A null, zero or negative size is left out. In French, 42.5 gives "42,5 m²".
        if (listingSize is > 0)
            parts.Add(listingSize.Value.ToString("0.##", LanguageLocalizer.Instance.Culture) + " m²");

        // Null pieces count as none, and each type yields one pluralised part.
        foreach (var (type, count) in ListingComposition.Of((pieces ?? Array.Empty<ListingPieceDto>()).Select(p => p.Type)))
            parts.Add(Plural.Format(count, $"PieceCount{type}One", $"PieceCount{type}Many"));

        // With no size and no pieces, this returns an empty string.
        return string.Join(Separator, parts);
    }
}
