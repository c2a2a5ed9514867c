/*
 * Availability of a listing; Disponible and Free share Available's value, and Vendu shares Sold's.
 */
namespace CytaVex.Listings;

public enum ListingAvailabilityType
{
    Available = 0,
    Disponible = Available,
    Free = Available,
    IsAvailableShortTerm = 1,
    IsAvailableOnAppointment = 2,
    Reserved = 3,
    Rented = 4,
    Sold = 5,
    Vendu = Sold,
}
