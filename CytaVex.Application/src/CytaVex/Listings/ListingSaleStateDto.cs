/*
 * Reports a listing's sale state and works out which sale actions are allowed from IsForSale,
 * Availability and AcceptedQuote.
 */
using CytaVex.Sales;

namespace CytaVex.Listings;

public sealed class ListingSaleStateDto
{
    public Guid ListingId { get; set; }
    public ListingAvailabilityType Availability { get; set; }
    public bool IsForSale { get; set; }
    public QuoteDto? AcceptedQuote { get; set; }
    public List<QuoteDto> Quotes { get; set; } = [];

    public bool CanQuote => IsForSale && Availability == ListingAvailabilityType.Available;
    /// <summary>
    /// Confirming needs an accepted quote and any availability but Sold, so an Available listing
    /// with an accepted quote qualifies.
    /// </summary>
    public bool CanConfirmSale => IsForSale
        && AcceptedQuote is not null
        && Availability != ListingAvailabilityType.Sold;
    public bool CanCancelSale => IsForSale && Availability == ListingAvailabilityType.Sold;
}
