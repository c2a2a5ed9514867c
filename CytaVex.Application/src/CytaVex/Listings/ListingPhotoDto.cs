namespace CytaVex.Listings;

/// <summary>
/// One listing photo + its position/cover flag for the photo-management UI.
/// </summary>
public sealed class ListingPhotoDto
{
    /// <summary>The photo's file id.</summary>
    public Guid FileId { get; set; }

    /// <summary>
    /// Falls back to the file name when the picture name is blank, and to empty when both are
    /// missing.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Empty when the file has no content type, never null.
    /// </summary>
    public string ContentType { get; set; } = string.Empty;

    /// <summary>0-based position within the listing's photo order (smaller = first).</summary>
    public int Rank { get; set; }

    /// <summary>`true` when this photo is the listing's cover.</summary>
    public bool IsCover { get; set; }

    /// <summary>
    /// Photo bytes, filled only when requested (`GetAsync(withContent: true)`); otherwise `null`.
    /// </summary>
    public byte[]? Content { get; set; }
}
