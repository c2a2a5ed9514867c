using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Files;

namespace CytaVex.Listings;

/// <summary>
/// Per-listing photo ORDER + cover flag.
///
/// <para>A separate row keyed per `(ListingId, FileId)` rather than a field on <see cref="File"/>,
/// so the order and cover of a picture are kept per listing. Cover exclusivity is service-owned
/// (<c>ListingPhotoService</c>).</para>
/// </summary>
public class ListingPhotoOrder : FullAuditedCompanyEntity<Guid>
{
    /// <summary>Owning listing (FK).</summary>
    public Guid ListingId { get; set; }

    /// <summary>The <see cref="File"/> (photo) this row orders — a listing picture only.</summary>
    public Guid FileId { get; set; }

    /// <summary>0-based position (smaller = earlier).</summary>
    public int Rank { get; set; }

    /// <summary>The listing cover flag (at most one <c>true</c> per listing, service-enforced).</summary>
    public bool IsCover { get; set; }
}
