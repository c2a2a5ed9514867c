/*
 * Sort orders for cashier entries, by date or by amount.
 */
namespace cytaVex.Modules.Cashier.Models
{
    public enum SortType
    {
        DateAscending,
        DateDescending,
        AmountIncreasing,
        AmountDecreasing,
    }
}
