/*
 * State of a listing for one night; Available equals Free, and Occupied equals Booked.
 */
namespace CytaVex.Listings;

public enum NightlyAvailabilityState
{
    Free = 0,
    Available = Free,
    Booked = 1,
    Occupied = Booked,
    Closed = 2,
    Withdrawn = 3,
    NotMarketed = 4,
    Inaccessible = 5,
}
