namespace CytaVex.Financing;

/// <summary>One schedule line: its share, its amount and whether it is covered.</summary>
public sealed class ScheduleTargetDto
{
    /// <summary>The schedule line id.</summary>
    public Guid Id { get; set; }
    /// <summary>The percentage of the payment schedule.</summary>
    public double Percentage { get; set; }
    /// <summary>The amount required for this line.</summary>
    public decimal Amount { get; set; }
    /// <summary>True when this line is fully covered.</summary>
    public bool IsPaid { get; set; }
    /// <summary>True when this line waits for announced progress that has not arrived yet.</summary>
    public bool IsAwaitingMilestone { get; set; }
}

/// <summary>What happened when the net of a disbursement was linked to the schedule.</summary>
public sealed class DisbursementResultDto
{
    /// <summary>The part of the net amount linked to the schedule.</summary>
    public decimal Received { get; set; }
    /// <summary>The part of the net amount applied to the schedule.</summary>
    public decimal Settled { get; set; }
    /// <summary>Money received above the schedule: it will settle what comes later.</summary>
    public decimal Excess { get; set; }
    /// <summary>Money still missing to pay the schedule in full.</summary>
    public decimal Shortfall { get; set; }
    /// <summary>True when the loan is fully settled: the carrier may close.</summary>
    public bool FileDisbursed { get; set; }
}

/// <summary>What the disbursement tranches represent compared to what the loan approves.</summary>
public sealed class TranchePlanDto
{
    /// <summary>The amount the loan approves.</summary>
    public decimal ApprovedAmount { get; set; }
    /// <summary>The sum of the recorded disbursement tranches.</summary>
    public decimal PlannedTotal { get; set; }
    /// <summary>What is left to disburse; negative when more was planned than approved.</summary>
    public decimal RemainingToDisburse { get; set; }
    /// <summary>The recorded tranches, by rank.</summary>
    public List<CreditTrancheDto> Tranches { get; set; } = [];
}
