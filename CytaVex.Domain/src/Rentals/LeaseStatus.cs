/*
 * Lease states; most extra names are aliases for the four base values.
 */
namespace CytaVex.Rentals;

public enum LeaseStatus
{
    Draft = 0,
    Active = 1,
    Terminated = 2,
    Expired = 3,
    Brouillon = Draft,
    Proposed = Draft,
    EnCours = Active,
    /// <summary>
    /// Amended is a separate fifth value, 4, not an alias.
    /// </summary>
    Amended = 4,
    Resilie = Terminated,
    Ended = Terminated,
    Expire = Expired,
}
