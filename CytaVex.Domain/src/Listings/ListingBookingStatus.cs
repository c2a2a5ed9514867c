/*
 * Booking states of a listing; Tentative equals Pending, and declared order is not value order:
 * Reserved is 7.
 */
namespace CytaVex.Listings;

public enum ListingBookingStatus
{
    Pending = 0,
    Tentative = Pending,
    Option = 1,
    Confirmed = 2,
    Reserved = 7,
    Paid = 3,
    CheckedIn = 4,
    CheckedOut = 5,
    Cancelled = 6,
}
