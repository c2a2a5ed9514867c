namespace CytaVex.Listings;

/// <summary>
/// Contract for listing photos with a per-listing photo ORDER + COVER flag.
/// </summary>
public interface IListingPhotoService
{
    /// <summary>
    /// Photos of a listing — ordered by explicit rank (smallest first; unranked photos fall to the
    /// end in creation order), each with its <see cref="ListingPhotoDto.IsCover"/> flag. Content
    /// bytes are included only when <paramref name="withContent"/>.
    /// </summary>
    Task<List<ListingPhotoDto>> GetAsync(Guid listingId, bool withContent = false);

    /// <summary>
    /// Replace a listing's photo order in one call — <paramref name="fileIdsInOrder"/> is the new
    /// sequence; every entry must be a photo of the listing, and order rows of photos left out
    /// are removed (the files themselves are not deleted).
    /// </summary>
    Task SetOrderAsync(Guid listingId, IReadOnlyList<Guid> fileIdsInOrder);

    /// <summary>
    /// Mark one photo as the listing's single explicit cover and move it to the first position.
    /// </summary>
    Task SetCoverAsync(Guid listingId, Guid fileId);
}
