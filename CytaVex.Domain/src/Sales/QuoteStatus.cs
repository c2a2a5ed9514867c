/*
 * Quote states from Draft to Converted; Acceptee and Signe both store as Accepted (2).
 */
namespace CytaVex.Sales;

public enum QuoteStatus
{
    Draft = 0,
    Sent = 1,
    Accepted = 2,
    Refused = 3,
    Expired = 4,
    Cancelled = 5,
    Converted = 6,
    Acceptee = Accepted,
    Signe = Accepted,
    Expire = Expired,
}
