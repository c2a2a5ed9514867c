/*
 * Declares the two sort orders by name, ascending and descending.
 */
namespace cytaVex.apps.Module.Clients.Models;

public enum SortType
{
    NameAscending,
    NameDescending,
}
