/*
 * Rent billing period; Yearly is an alias with the same value as Annual (2).
 */
namespace CytaVex.Rentals;

public enum RentPeriodicity
{
    Monthly = 0,
    Quarterly = 1,
    Annual = 2,
    Yearly = Annual,
}
