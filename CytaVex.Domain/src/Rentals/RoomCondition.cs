/*
 * Condition grades running from Good (0) through Fair to Degraded (2).
 */
namespace CytaVex.Rentals;

public enum RoomCondition
{
    Good = 0,
    Fair = 1,
    Degraded = 2,
}
