/*
 * Decides, for one day, whether each requested listing is available. It loads the listings and
 * their non-cancelled bookings in two read-only queries and hands each listing's data to
 * ListingAvailability.At. The single-id overload delegates to the batch overload and falls back to
 * Available with no further data when no listing matched.
 */
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings;

public class ListingAvailabilityService : AppServiceBase, IListingAvailabilityService
{
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<ListingBooking, Guid> _bookings;

    public ListingAvailabilityService(
        IRepository<Listing, Guid> listings,
        IRepository<ListingBooking, Guid> bookings,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _listings = listings;
        _bookings = bookings;
    }

    public async Task<NightlyAvailability> AtAsync(Guid listingId, DateTime? day = null)
    {
        var batch = await AtAsync([listingId], day);

        // An id with no matching listing has no entry in the batch result, so an unknown id reads
        // as Available instead of failing.
        return batch.TryGetValue(listingId, out var availability)
            ? availability
            : new NightlyAvailability(NightlyAvailabilityState.Available, null);
    }

    public async Task<IReadOnlyDictionary<Guid, NightlyAvailability>> AtAsync(
        IReadOnlyCollection<Guid> listingIds,
        DateTime? day = null)
    {
        var result = new Dictionary<Guid, NightlyAvailability>();

        // An empty id collection returns an empty dictionary without querying either repository.
        if (listingIds.Count == 0)
        {
            return result;
        }

        // The time of day is dropped, so 15:30 on a given day becomes midnight of that day before
        // evaluation.
        var today = (day ?? DateTime.Today).Date;

        // Nur die benoetigten Listings/Buchungen laden (kein voller Table-Scan).
        var listings = await _listings.GetAll()
            .AsNoTracking()
            .Where(listing => listingIds.Contains(listing.Id))
            .Select(listing => new
            {
                listing.Id,
                listing.Availability,
                listing.RentFromDate,
                listing.RentToDate
            })
            .ToListAsync();

        // Cancelled bookings are filtered out in the query, so they never reach the occupied
        // ranges.
        var bookings = await _bookings.GetAll()
            .AsNoTracking()
            .Where(booking => listingIds.Contains(booking.ListingId)
                              && (int)booking.Status != (int)ListingBookingStatus.Cancelled)
            .Select(booking => new { booking.ListingId, booking.CheckIn, booking.CheckOut })
            .ToListAsync();

        foreach (var listing in listings)
        {
            // Bookings are matched to each listing in memory, scanning the whole loaded booking
            // list once per listing.
            var occupied = bookings
                .Where(booking => booking.ListingId == listing.Id)
                .Select(booking => new OccupiedRange(booking.CheckIn, booking.CheckOut))
                .ToList();

            // Any availability type other than Available is passed on as permanently rented.
            var permanentlyRented = listing.Availability != ListingAvailabilityType.Available;

            // Results are keyed by listing id, so duplicate input ids still yield one entry.
            result[listing.Id] = ListingAvailability.At(
                today,
                permanentlyRented,
                listing.RentFromDate,
                listing.RentToDate,
                occupied);
        }

        return result;
    }
}
