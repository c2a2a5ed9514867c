/*
 * Defines two name ordering choices: ascending and descending.
 */
namespace CytaVex.Apps.Module.Clients.Models;

public enum SortType
{
    /// <summary>
    /// As the first member, this is the enum's default value.
    /// </summary>
    NameAscending,

    NameDescending
}
