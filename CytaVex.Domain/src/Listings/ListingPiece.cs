using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Listings;

[Table("ListingPieces", Schema = "listings")]
public class ListingPiece : CompanyEntityBase<Guid>
{
    public string? Name { get; set; }

    public ListingPieceType Type { get; set; }

    /// <summary>In square metres; 0 when the room is only counted, not measured.</summary>
    public double Size { get; set; }

    public virtual List<CytaVex.Files.File>? Pictures { get; set; }

    public Guid ListingId { get; set; }

    public virtual Listing? Listing { get; set; }
}
