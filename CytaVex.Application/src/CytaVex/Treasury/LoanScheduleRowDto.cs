namespace CytaVex.Treasury;

/// <summary>One instalment of a loan's schedule, and whether it is already posted.</summary>
public class LoanScheduleRowDto
{
    public int Number { get; set; }
    public DateTime Date { get; set; }
    public decimal OpeningBalance { get; set; }
    public decimal Interest { get; set; }
    public decimal Principal { get; set; }
    public decimal Total { get; set; }
    public decimal ClosingBalance { get; set; }
    public bool IsDeferral { get; set; }
    public bool IsPosted { get; set; }
}

public class EarlyRepaymentDto
{
    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}

/// <summary>What a posting run of the due instalments did.</summary>
public class LoanPostingRunDto
{
    public int Posted { get; set; }
    public int AlreadyDone { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal TotalInterest { get; set; }
}

/// <summary>An instalment still to pay, as the cash-flow forecast reads it.</summary>
public class LoanForecastLineDto
{
    public Guid LoanId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string BankName { get; set; } = string.Empty;
    public int Number { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}
