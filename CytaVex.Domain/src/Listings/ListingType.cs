/*
 * Kind of property listed, valued 0 to 8, Other last.
 */
namespace CytaVex.Listings;

public enum ListingType
{
    Apartment = 0,
    House = 1,
    Villa = 2,
    Studio = 3,
    Office = 4,
    Shop = 5,
    Land = 6,
    Parking = 7,
    Other = 8,
}
