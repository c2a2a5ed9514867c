using CytaVex.Clients;

namespace CytaVex.Crm;

/// <summary>A deal as the pipeline shows it, with its client's name and lead score.</summary>
public class DealDto : EntityDto<Guid>
{
    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string Title { get; set; }
    public DealStage Stage { get; set; }
    public PropertyKind? PropertyKind { get; set; }
    public Guid? PropertyId { get; set; }
    public string PropertyName { get; set; }
    public string ProjectName { get; set; }
    public decimal? Amount { get; set; }
    public DateTime? ExpectedCloseDate { get; set; }
    public LossReason LossReason { get; set; }
    public string LossNote { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime? ClosedAt { get; set; }
    public int? Score { get; set; }
    public string ScoreExplanation { get; set; }
    public long? AssignedToUserId { get; set; }
    public bool IsOpen { get; set; }
}

/// <summary>Creates (empty Id) or updates a deal.</summary>
public class SaveDealDto : EntityDto<Guid>
{
    public Guid ClientId { get; set; }
    public string Title { get; set; }
    public PropertyKind? PropertyKind { get; set; }
    public Guid? PropertyId { get; set; }
    public string PropertyName { get; set; }
    public decimal? Amount { get; set; }
    public DateTime? ExpectedCloseDate { get; set; }
    public long? AssignedToUserId { get; set; }
}

public class PagedDealRequestDto : PagedInputDto, CytaVex.Lists.ISortedRequest
{
    public string Search { get; set; }
    public DealStage? Stage { get; set; }
    public bool OpenOnly { get; set; }
    public string SortKey { get; set; }
    public bool SortDescending { get; set; }
}

/// <summary>Deals and their summed amount at one stage of the pipeline.</summary>
public class DealStageCountDto
{
    public DealStage Stage { get; set; }
    public int Count { get; set; }
    public decimal Value { get; set; }
}

/// <summary>Won, lost and open deals, their values, the win rate and the median time to close.</summary>
public class DealConversionDto
{
    public int Won { get; set; }
    public int Lost { get; set; }
    public int Open { get; set; }
    public decimal WonValue { get; set; }
    public decimal OpenValue { get; set; }
    public double WinRate { get; set; }
    public double MedianDaysToClose { get; set; }
}

/// <summary>One property a deal looks at.</summary>
public class DealPropertyDto
{
    public Guid DealId { get; set; }
    public PropertyKind PropertyKind { get; set; }
    public Guid PropertyId { get; set; }
    public string PropertyLabel { get; set; } = string.Empty;
    public bool IsLost { get; set; }
}
