namespace CytaVex.Treasury;

/// <summary>What the cash-flow forecast is asked for: the horizon and the cautious scenario.</summary>
public class CashFlowForecastRequestDto
{
    public ForecastHorizon Horizon { get; set; }

    /// <summary>Share (0–100) of the certain inflows the cautious scenario delays.</summary>
    public decimal CautiousPercent { get; set; }

    /// <summary>How many weeks those inflows are delayed.</summary>
    public int CautiousDelayWeeks { get; set; }

    /// <summary>Shift each client's instalments by the delay that client usually pays with.</summary>
    public bool ApplyObservedDelays { get; set; }

    public decimal? LowBalanceThreshold { get; set; }
}

/// <summary>The forecast: the opening balance, then one bucket per week or month.</summary>
public class CashFlowForecastDto
{
    public ForecastHorizon Horizon { get; set; }
    public DateTime CalculatedAt { get; set; }
    public decimal OpeningBalance { get; set; }
    public List<CashFlowBucketDto> Buckets { get; set; } = new();
    public decimal TotalInflows { get; set; }
    public decimal TotalOutflows { get; set; }
    public CashFlowBucketDto? FirstNegativeBucket { get; set; }
    public CashFlowBucketDto? FirstCautiousNegativeBucket { get; set; }
    public CashFlowBucketDto? FirstBelowThresholdBucket { get; set; }
}

/// <summary>One period of the forecast, Start and End included.</summary>
public class CashFlowBucketDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Label { get; set; } = string.Empty;
    public bool IsWeekly { get; set; }
    public List<CashFlowLineDto> Lines { get; set; } = new();
    public decimal Inflows { get; set; }
    public decimal Outflows { get; set; }
    public decimal Net => Inflows - Outflows;
    public decimal ClosingBalance { get; set; }
    public decimal CautiousClosingBalance { get; set; }
}

/// <summary>One expected movement; a positive amount comes in, a negative one goes out.</summary>
public class CashFlowLineDto
{
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public CashFlowSource Source { get; set; }
    public string Label { get; set; } = string.Empty;
    public string PartyName { get; set; } = string.Empty;
    public string EntityKind { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public bool IsOverdue { get; set; }
    public bool IsEstimated { get; set; }
}
