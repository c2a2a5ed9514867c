namespace CytaVex.Treasury;

/// <summary>
/// Read model of a loan with its reimbursement state, for the screens.
/// </summary>
public record class LoanDto
{
    /// <summary>Identifier of the loan.</summary>
    public System.Guid Id { get; set; }

    /// <summary>Label of the loan.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Name of the lending institution.</summary>
    public string BankName { get; set; } = string.Empty;

    /// <summary>Bank account of the loan, or <c>null</c> when not linked.</summary>
    public System.Guid? BankAccountId { get; set; }

    /// <summary>Principal borrowed.</summary>
    public decimal Principal { get; set; }

    /// <summary>Annual rate, in percent.</summary>
    public decimal AnnualRatePercent { get; set; }

    /// <summary>Duration in monthly instalments.</summary>
    public int DurationMonths { get; set; }

    /// <summary>Deferral months.</summary>
    public int DeferralMonths { get; set; }

    /// <summary>Kind of deferral.</summary>
    public LoanDeferralKind DeferralKind { get; set; }

    /// <summary>Start date of the loan.</summary>
    public System.DateTime StartDate { get; set; } = System.DateTime.Today;

    /// <summary>Guarantees, free text.</summary>
    public string? Guarantees { get; set; }

    /// <summary>Notes, free text.</summary>
    public string? Notes { get; set; }

    /// <summary>Lifecycle state.</summary>
    public LoanStatus Status { get; set; } = LoanStatus.Planned;

    /// <summary>Early repayment effect.</summary>
    public LoanEarlyRepaymentEffect? EarlyRepaymentEffect { get; set; }

    /// <summary>Whether the credit has been granted.</summary>
    public bool IsDisbursed { get; set; }

    /// <summary>Whether the credit has some postings.</summary>
    public bool HasPostings { get; set; }

    /// <summary>Principal still outstanding.</summary>
    public decimal Outstanding { get; set; }

    /// <summary>Date of the next instalment still to be paid, or <c>null</c> when none is left.</summary>
    public System.DateTime? NextInstalmentDate { get; set; }

    /// <summary>Amount due on the next instalment.</summary>
    public decimal NextInstalmentAmount { get; set; }

    /// <summary>Number of overdue instalments.</summary>
    public int OverdueInstalments { get; set; }

    /// <summary>Principal already repaid.</summary>
    public decimal PrincipalRepaid { get; set; }

    /// <summary>Interest already paid.</summary>
    public decimal InterestPaid { get; set; }

    /// <summary>Number of instalments already posted.</summary>
    public int InstalmentsPosted { get; set; }

    /// <summary>Number of instalments of the plan.</summary>
    public int InstalmentsCount { get; set; }

    /// <summary>Total interest of the planned reimbursement.</summary>
    public decimal TotalInterest { get; set; }

    /// <summary>Amount of the extra repayments towards the principal already made.</summary>
    public decimal EarlyRepaymentsTotal { get; set; }

    /// <summary>Date of the last planned instalment, or <c>null</c> when the loan has no plan.</summary>
    public System.DateTime? LastInstalmentDate { get; set; }
}
