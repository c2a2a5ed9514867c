/*
 * Client origins. NotSpecified equals Unknown (0), so both read back as the same value.
 */
namespace CytaVex.Clients;

public enum ClientSource
{
    Unknown = 0,
    Website = 1,
    Walkin = 2,
    Referral = 3,
    Phone = 4,
    Ads = 5,
    Partner = 6,
    Other = 7,
    NotSpecified = Unknown,
}
