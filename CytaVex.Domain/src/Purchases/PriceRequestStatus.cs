/*
 * State of a price request: Draft (0), Open, Awarded or Cancelled (3).
 */
namespace CytaVex.Purchases;

public enum PriceRequestStatus
{
    Draft = 0,
    Open = 1,
    Awarded = 2,
    Cancelled = 3,
}
