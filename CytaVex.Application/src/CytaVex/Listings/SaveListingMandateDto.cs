/*
 * Carries mandate input, with RowVersion as its concurrency token. DurationMonths starts at 12
 * when not set, and Id is nullable while ListingId and OwnerId are not.
 */
using CytaVex.Domain;

namespace CytaVex.Listings;

public sealed class SaveListingMandateDto : IHasConcurrencyToken
{
    public byte[]? RowVersion { get; set; }
    public Guid? Id { get; set; }
    public Guid ListingId { get; set; }
    public Guid OwnerId { get; set; }
    public ListingMandateKind Kind { get; set; }
    public DateTime StartDate { get; set; }
    public int DurationMonths { get; set; } = 12;
    public decimal FeePercent { get; set; }
    public string? Notes { get; set; }
}
