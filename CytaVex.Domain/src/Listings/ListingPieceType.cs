/*
 * Kinds of rooms and spaces of a listing, valued 0 to 9, Room first.
 */
namespace CytaVex.Listings;

public enum ListingPieceType
{
    Room = 0,
    Bedroom = 1,
    LivingRoom = 2,
    DiningRoom = 3,
    Kitchen = 4,
    Bathroom = 5,
    Office = 6,
    Garage = 7,
    Garden = 8,
    Balcony = 9,
}
