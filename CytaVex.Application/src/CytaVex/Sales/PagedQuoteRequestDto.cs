/*
 * Carries one page request for the quote list: sort key and direction, rows to skip, page size (25
 * unless set), and optional text, status and project filters.
 */
using CytaVex.Lists;

namespace CytaVex.Sales;

/// <summary>Server-driven list request for commercial proposals.</summary>
public sealed class PagedQuoteRequestDto : ISortedRequest
{
    public string? SortKey { get; set; }
    public bool SortDescending { get; set; }

    public int SkipCount { get; set; }
    public int MaxResultCount { get; set; } = 25;

    public string? Search { get; set; }
    public QuoteStatus? Status { get; set; }
    public Guid? ProjectId { get; set; }
}
