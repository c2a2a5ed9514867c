/*
 * Reasons a client was lost. None (0) is also the value a field holds when never set.
 */
namespace CytaVex.Clients;

public enum LossReason
{
    None = 0,
    Price = 1,
    Financing = 2,
    Competitor = 3,
    Timing = 4,
    NoSuitableProperty = 5,
    Unreachable = 6,
    NotQualified = 7,
    Other = 8,
}
