/*
 * Compass orientation of a listing, stored as 0 to 3.
 */
namespace CytaVex.Listings;

public enum ListingOrientationType
{
    North = 0,
    South = 1,
    East = 2,
    West = 3,
}
