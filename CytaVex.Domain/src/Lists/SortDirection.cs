/*
 * Ascending is 0, the default; ISortedRequest carries this choice as the bool SortDescending.
 */
namespace CytaVex.Lists;

public enum SortDirection
{
    Ascending,
    Descending
}
