/*
 * How a listing is managed: Managed (0) or Trust (1).
 */
namespace CytaVex.Listings;

public enum ListingManagementMode
{
    Managed = 0,
    Trust = 1,
}
