namespace CytaVex.Listings.Dtos;

/// <summary>
/// Vue courte d'une pièce pour le slider mobile : nom, type, superficie,
/// vignette (1re photo) et nombre total de photos.
/// </summary>
public sealed class ListingPieceCardDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// Defaults to an empty string, so a piece with no name set reads as blank rather than null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public ListingPieceType Type { get; set; }
    /// <summary>Superficie en m² (0 si non renseignée).</summary>
    public double Size { get; set; }
    /// <summary>1re photo de la pièce, null si aucune.</summary>
    public byte[]? Thumbnail { get; set; }
    /// <summary>Nombre total de photos rattachées à la pièce.</summary>
    public int PictureCount { get; set; }
}
