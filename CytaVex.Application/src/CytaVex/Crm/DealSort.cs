/*
 * Deal sort orders, each pinned to an explicit number from zero through five.
 */
namespace CytaVex.Crm;

public enum DealSort
{
    Newest = 0,
    ExpectedAscending = 1,
    ExpectedDescending = 2,
    AmountDecreasing = 3,
    AmountIncreasing = 4,
    ScoreDescending = 5
}
