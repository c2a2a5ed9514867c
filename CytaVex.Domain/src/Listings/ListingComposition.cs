namespace CytaVex.Listings;

//Pure arithmetic behind the listing's composition, kept free of the EF model so it stays
//trivial to unit-test.

public static class ListingComposition
{
    /// <summary>
    /// Sets both the output order and which types appear at all. A piece type not listed here is
    /// counted but then dropped from the result.
    /// </summary>
    private static readonly ListingPieceType[] ReadingOrder =
    [
        ListingPieceType.Bedroom, ListingPieceType.Room,
        ListingPieceType.LivingRoom, ListingPieceType.DiningRoom, ListingPieceType.Kitchen,
        ListingPieceType.Bathroom, ListingPieceType.Office, ListingPieceType.Balcony, ListingPieceType.Garden,
        ListingPieceType.Garage
    ];

    /// <summary>
    /// Collapses the recorded pieces into one row per kind, named and ordered so the
    /// presentation reads flat: bedrooms and rooms first, then the daily rooms, then the rest.
    /// </summary>
    public static IReadOnlyList<(ListingPieceType Type, int Count)> Of(IEnumerable<ListingPieceType> pieces)
    {
        var counts = new Dictionary<ListingPieceType, int>();
        foreach (var piece in pieces)
        {
            // Duplicates add up, so three Bedroom entries become one row (Bedroom, 3).
            counts[piece] = counts.TryGetValue(piece, out var current) ? current + 1 : 1;
        }

        return ReadingOrder
            .Where(counts.ContainsKey)
            .Select(type => (type, counts[type]))
            .ToList();
    }

    /// <summary>
    /// Zero and negative sizes are ignored, so pieces that are only counted add nothing.
    /// </summary>
    public static double TotalPieceSize(IEnumerable<double> sizes) => sizes.Where(size => size > 0).Sum();

    /// <summary>
    /// True when the pieces together exceed the land recorded on the listing. The overrun is
    /// reported rather than refused: areas may legitimately be measured before the land is
    /// entered, and summing them is only a heuristic over the real floor plan.
    /// </summary>
    public static bool PiecesExceedListing(double totalPieceSize, double? listingSize) =>
        listingSize is > 0 && totalPieceSize - listingSize.Value > 0.01;
}
