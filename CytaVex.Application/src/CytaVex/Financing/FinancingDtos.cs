namespace CytaVex.Financing;

/// <summary>A document a bank asks for, and within how many days.</summary>
public class BankDocumentTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int DueDays { get; set; } = 7;
    public int Order { get; set; }
}

/// <summary>One document of a credit file: provided, pending, overdue or not applicable.</summary>
public class CreditFileDocumentDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int DueDays { get; set; }
    public bool IsProvided { get; set; }
    public DateTime? ProvidedAt { get; set; }
    public Guid? AttachmentId { get; set; }
    public bool IsNotApplicable { get; set; }
    public string? NotApplicableReason { get; set; }
    public bool IsPending { get; set; }
    public bool IsOverdue { get; set; }
}

/// <summary>One tranche of a credit's disbursement plan.</summary>
public class CreditTrancheDto
{
    public Guid Id { get; set; }
    public int Order { get; set; }
    public string Label { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public Guid? MilestoneId { get; set; }
    public string? MilestoneName { get; set; }
    public bool IsAwaitingMilestone { get; set; }
    public bool IsDisbursed { get; set; }
    public DateTime? DisbursedAt { get; set; }
    public decimal? ReceivedAmount { get; set; }
    public decimal ExcessAmount { get; set; }
    public DateTime? LastCancelledAt { get; set; }
}

/// <summary>A tranche as the plan editor sends it.</summary>
public class SaveTrancheDto
{
    public string Label { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public Guid? MilestoneId { get; set; }
}
