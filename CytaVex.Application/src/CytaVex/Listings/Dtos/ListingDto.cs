using CytaVex.Domain;
using CytaVex.Clients;
using System.ComponentModel.DataAnnotations;

namespace CytaVex.Listings.Dtos;

/// <summary>
/// One row of a property listing (annonce immobilière).
/// </summary>
public class ListingDto : EntityDto<System.Guid>
{
    /// <summary>
    /// Name and address are the only fields required on input.
    /// </summary>
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// All classification enums are nullable, so consumers must handle a listing with no type,
    /// kind, condition or availability.
    /// </summary>
    public ListingType? Type { get; set; }

    public ListingKindType? Kind { get; set; }

    /// <summary>Surface in square metres.</summary>
    public double? Size { get; set; }

    public ListingOrientationType? Orientation { get; set; }

    // --- Pricing ---

    public decimal? PreferredSellingPrice { get; set; }

    public decimal? ActualSellingPrice { get; set; }

    public decimal? ReferenceSellingPrice { get; set; }

    public decimal? RentByMonthPrice { get; set; }

    public decimal? RentByDayPrice { get; set; }

    // --- Rental availability ---

    public System.DateTime? RentFromDate { get; set; }

    public System.DateTime? RentToDate { get; set; }

    // --- Identity and location ---

    public string Description { get; set; }

    public bool IsOffPlan { get; set; }

    [Required]
    public string Address { get; set; }

    public string City { get; set; }

    public string District { get; set; }

    public string Neighborhood { get; set; }

    public double? Latitude { get; set; }

    public double? Longitude { get; set; }

    public int? YearBuilt { get; set; }

    public int? TotalFloors { get; set; }

    public ListingConditionType? Condition { get; set; }

    public ListingAvailabilityType? Availability { get; set; }

    /// <summary>
    /// Unlike the other enums, the management mode is not nullable and falls back to the enum's
    /// default value when not sent.
    /// </summary>
    public ListingManagementMode ManagementMode { get; set; }

    public List<ListingPieceDto> Pieces { get; set; }

    /// <summary>
    /// Pictures here are the listing's own; a piece carries its own picture list.
    /// </summary>
    public List<CytaVex.Files.File> Pictures { get; set; }

    /// <summary>The owner (client) of the property, if known.</summary>
    public System.Guid? ClientId { get; set; }

    public virtual CytaVex.Clients.Dtos.GetClientDto Client { get; set; }
}

/// <summary>
/// The pictures of a listing grouped under the piece they belong to.
/// </summary>
public sealed class ListingPiecePicturesDto
{
    /// <summary>The piece the pictures belong to.</summary>
    public System.Guid PieceId { get; set; }

    public string PieceName { get; set; } = string.Empty;

    public List<CytaVex.Files.File> Pictures { get; set; } = new();
}

/// <summary>
/// A room of a listing, with its surface and its own pictures; it points back to its listing.
/// </summary>
public class ListingPieceDto : EntityDto<System.Guid>
{
    public string Name { get; set; }
    public ListingPieceType Type { get; set; }
    public double Size { get; set; }
    public List<Files.File> Pictures { get; set; }
    public System.Guid ListingId { get; set; }
    public ListingDto Listing { get; set; }
}

/// <summary>
/// Paged list request. Filters that are null are not applied.
/// </summary>
public class PagedListingsDto : CytaVex.Domain.PagedInputDto, CytaVex.Lists.ISortedRequest
{
    /// <summary>
    /// Null sort key leaves the ordering to the list handler.
    /// </summary>
    public string? SortKey { get; set; }

    public bool SortDescending { get; set; }

    public ListingType? Type { get; set; }

    public ListingKindType? Kind { get; set; }

    public ListingAvailabilityType? Availability { get; set; }

    public ListingConditionType? Condition { get; set; }

    /// <summary>
    /// Free-text search; as with the other filters, null means no filtering.
    /// </summary>
    public string Search { get; set; }
}
