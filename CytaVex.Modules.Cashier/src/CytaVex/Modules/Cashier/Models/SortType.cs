/*
 * Lists the sort orders: by date or by amount, each in either direction.
 */
namespace CytaVex.Modules.Cashier.Models;

public enum SortType
{
    DateAscending,
    DateDescending,
    AmountIncreasing,
    AmountDecreasing,
}
