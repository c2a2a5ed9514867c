/*
 * Filters, sorts and pages a booking query. Its four filters are nullable, and each page holds 12
 * rows by default, starting at SkipCount 0.
 */
using CytaVex.Lists;

namespace CytaVex.Listings;

public sealed class PagedBookingsRequestDto : ISortedRequest
{
    public Guid? ListingId { get; set; }
    public ListingBookingStatus? Status { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public string? SortKey { get; set; }
    public bool SortDescending { get; set; }
    public int SkipCount { get; set; }
    public int MaxResultCount { get; set; } = 12;
}
