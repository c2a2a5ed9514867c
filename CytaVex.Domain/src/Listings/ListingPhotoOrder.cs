/*
 * Stores one file's rank and cover flag within a listing, as a row of the ListingPhotoOrders
 * table.
 */
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Listings;

[Table("ListingPhotoOrders", Schema = "listings")]
public class ListingPhotoOrder : CompanyEntityBase<Guid>
{
    public Guid ListingId { get; set; }

    public Guid FileId { get; set; }

    public int Rank { get; set; }

    public bool IsCover { get; set; }
}
