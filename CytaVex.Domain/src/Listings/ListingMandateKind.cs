/*
 * Kind of mandate on a listing: Simple (0) or Exclusive (1).
 */
namespace CytaVex.Listings;

public enum ListingMandateKind
{
    Simple = 0,
    Exclusive = 1,
}
