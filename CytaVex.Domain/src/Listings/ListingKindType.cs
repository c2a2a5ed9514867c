/*
 * Kind of listing: sale, long-term rent or short-term booking, each reachable under several alias
 * names that share one value; Real is 3.
 */
namespace CytaVex.Listings;

public enum ListingKindType
{
    Sale = 0,
    Vente = Sale,
    ForSale = Sale,
    IsForSale = Sale,
    Rent = 1,
    Rental = Rent,
    LongTerm = Rent,
    RentMonthly = Rent,
    IsForRentLong = Rent,
    Booking = 2,
    ShortTerm = Booking,
    RentByDay = Booking,
    RentDialy = Booking,
    IsForRentShortTerm = Booking,
    Real = 3,
}
