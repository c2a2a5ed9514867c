/*
 * Defines six sort orders: name, bloc count or total amount, each in either direction.
 */
namespace CytaVex.Modules.Promotions.Models;
public enum SortType
{
    /// <summary>
    /// Members take implicit values zero through five in declaration order.
    /// </summary>
    NameAscending,
    NameDescending,
    NumberOfBlocsIncreasing,
    NumberOfBlocsDecreasing,
    TotalAmountIncreasing,
    TotalAmountDecreasing,

}
