/*
 * Client pipeline states, stored as the fixed values 0 to 14. Negotiation equals Negotiating (6),
 * so a stored 6 cannot tell which of the two names was set.
 */
namespace CytaVex.Clients;

public enum ClientStatus
{
    New = 0,
    NotAssigned = 1,
    InProgress = 2,
    Followed = 3,
    Qualified = 4,
    Viewing = 5,
    Negotiating = 6,
    Pending = 7,
    Won = 8,
    DealClosed = 9,
    Converted = 10,
    Closed = 11,
    Lost = 12,
    NotInterested = 13,
    Cold = 14,
    Negotiation = Negotiating,
}
