/*
 * State of a reservation option; Pending is an alias of Active (0).
 */
namespace CytaVex.Projects;

public enum ReservationOptionStatus
{
    Active = 0,
    Pending = Active,
    Confirmed = 1,
    Cancelled = 2,
    Expired = 3,
}
