namespace CytaVex.Print.Documents;

/// <summary>
/// The account a fiscal charge régularisation opens onto, in the shape the page
/// wants: the totals the page computed, one <see cref="ChargeNoticeLine"/> per
/// settlement row in its order, and the verdict block. Every amount is already
/// laid out there, so the document and the approximation the user prints from
/// cannot tell different stories about one account.
/// </summary>
public sealed class ChargeNotice
{
    /// <summary>The occupier being settled against.</summary>
    public required string TenantName { get; init; }

    /// <summary>What the notice covers.</summary>
    public required string ListingName { get; init; }

    /// <summary>The lease's number, when it has one.</summary>
    public required string LeaseNumber { get; init; }

    /// <summary>
    /// PeriodStart and PeriodEnd are formatted text and are never parsed here.
    /// </summary>
    public string PeriodStart { get; init; } = string.Empty;

    public string PeriodEnd { get; init; } = string.Empty;

    /// <summary>This occupier's share of the building.</summary>
    public string SharePercent { get; init; } = string.Empty;

    /// <summary>The page's own order, one row per account line.</summary>
    public IReadOnlyList<ChargeNoticeLine> Lines { get; init; } = [];

    /// <summary>
    /// PropertyTotal is the building-wide figure, and RealShare is already derived from it by the
    /// page; the document never applies SharePercent to it.
    /// </summary>
    public string PropertyTotal { get; init; } = string.Empty;

    /// <summary>The occupier's real cost over the period.</summary>
    public string RealShare { get; init; } = string.Empty;

    /// <summary>What the occupier paid on account through the year.</summary>
    public string CollectedAdvance { get; init; } = string.Empty;

    /// <summary>Key, not text — matches what the page shows.</summary>
    public string VerdictKey { get; init; } = string.Empty;

    /// <summary>Matches what the page's headline says.</summary>
    public string Balance { get; init; } = string.Empty;
}
