using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients;
using CytaVex.Company;

namespace CytaVex.Listings;

/// <summary>
/// A property offered by the agency: for sale, for long-term rent or for short stays, with its
/// location, prices, rooms and pictures, and the owner (client) who entrusted it.
/// </summary>
[Table("Listings", Schema = "listings")]
public class Listing : CompanyEntityBase<Guid>
{
    [Required]
    public string Name { get; set; }
    public string Description { get; set; }

    public ListingType Type { get; set; }
    public ListingKindType Kind { get; set; }
    public ListingConditionType Condition { get; set; }
    public ListingOrientationType Orientation { get; set; }
    public ListingAvailabilityType Availability { get; set; }
    public ListingManagementMode ManagementMode { get; set; }

    /// <summary>In square metres.</summary>
    public double Size { get; set; }
    public bool IsOffPlan { get; set; }
    public int YearBuilt { get; set; }
    public int TotalFloors { get; set; }

    public decimal? PreferredSellingPrice { get; set; }
    public decimal? ActualSellingPrice { get; set; }
    public decimal? ReferenceSellingPrice { get; set; }
    public decimal? RentByMonthPrice { get; set; }
    public decimal? RentByDayPrice { get; set; }

    public DateTime? RentFromDate { get; set; }
    public DateTime? RentToDate { get; set; }

    public string Address { get; set; }
    public string City { get; set; }
    public string District { get; set; }
    public string Neighborhood { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }

    public virtual List<ListingPiece> Pieces { get; set; }
    public virtual List<CytaVex.Files.File> Pictures { get; set; }

    /// <summary>The owner who entrusted the property.</summary>
    public Guid? ClientId { get; set; }
    public virtual Client Client { get; set; }

    // Read by the semantic cards (SemanticCardsService): the same values under the card's names, and
    // the rental terms the card carries.
    public string Title => Name;
    public ListingAvailabilityType ListingStatus => Availability;
    public ListingKindType PropertyKind => Kind;
    public DateTime? LastEntryDate => RentFromDate;
    [NotMapped] public bool IsFurnished { get; set; }
    [NotMapped] public string? RentalFrequency { get; set; }
    [NotMapped] public int Quantity { get; set; }
    [NotMapped] public int ContractDurationDays { get; set; }
}
