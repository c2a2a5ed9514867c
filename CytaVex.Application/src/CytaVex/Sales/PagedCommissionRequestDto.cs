using CytaVex.Lists;

namespace CytaVex.Sales;

/// <summary>Server-driven list request for commissions.</summary>
public sealed class PagedCommissionRequestDto : ISortedRequest
{
    public string? SortKey { get; set; }
    public bool SortDescending { get; set; }

    /// <summary>Show this rep's commissions only.</summary>
    public long? SellerUserId { get; set; }

    /// <summary>
    /// Show only commissions with no commercial rep attributed — the admin
    /// reassignment queue.
    /// </summary>
    public bool UnassignedOnly { get; set; }

    /// <summary>
    /// Null means every status is listed.
    /// </summary>
    public CommissionStatus? Status { get; set; }

    /// <summary>Filter by creation date, UTC.</summary>
    public DateTime? From { get; set; }
    /// <summary>
    /// From and To compare against the commission's creation time in UTC; callers passing local
    /// dates shift the window.
    /// </summary>
    public DateTime? To { get; set; }

    public int SkipCount { get; set; }
    /// <summary>
    /// A page holds 50 rows unless the caller asks otherwise.
    /// </summary>
    public int MaxResultCount { get; set; } = 50;
}
