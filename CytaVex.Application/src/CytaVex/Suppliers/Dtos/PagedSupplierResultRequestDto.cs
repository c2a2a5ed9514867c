/*
 * Supplier list request: the shared paging input plus an optional keyword, sort key and direction,
 * assigned user and category.
 */
using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Suppliers.Dtos;

public class PagedSupplierResultRequestDto : PagedInputDto, ISortedRequest
{
    public string? Keyword { get; set; }

    public string? SortKey { get; set; }

    public bool SortDescending { get; set; }

    public long? AssignedToUserId { get; set; }

    public Guid? CategoryId { get; set; }
}
