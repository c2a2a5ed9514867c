/*
 * Carries booking input, with RowVersion as its concurrency token. Id, NightlyRate and
 * DepositAmount are nullable, so a caller may leave them unset.
 */
using CytaVex.Domain;

namespace CytaVex.Listings;

public sealed class SaveListingBookingDto : IHasConcurrencyToken
{
    public byte[]? RowVersion { get; set; }
    public Guid? Id { get; set; }
    public Guid ListingId { get; set; }
    public Guid ClientId { get; set; }
    public DateTime CheckIn { get; set; }
    public DateTime CheckOut { get; set; }
    public decimal? NightlyRate { get; set; }
    public decimal? DepositAmount { get; set; }
}
