using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Domain;

/// <summary>
/// One page of a list, with the count of all rows the query matched.
/// </summary>
public class PagedResultDto<T>
{
    public int TotalCount { get; set; }
    public List<T> Items { get; set; } = [];

    public PagedResultDto()
    {
    }

    public PagedResultDto(int totalCount, IEnumerable<T> items)
    {
        TotalCount = totalCount;
        Items = items as List<T> ?? items?.ToList() ?? [];
    }
}
