namespace CytaVex.Accounting;

/// <summary>The balance of an account: credits less debits, and how many lines made it.</summary>
public class AccountBalanceDto
{
    public decimal Balance { get; set; }
    public int Movements { get; set; }
}

/// <summary>What closing a fiscal year booked: the result and the two entries.</summary>
public class FiscalYearCloseResult
{
    public int Year { get; set; }
    public decimal TotalIncome { get; set; }
    public decimal TotalExpense { get; set; }
    public decimal Result => TotalIncome - TotalExpense;
    public Guid ClosingEntryId { get; set; }
    public Guid AllocationEntryId { get; set; }
}

/// <summary>One ledger line of a third-party account, as the aged and auxiliary balances read it.</summary>
public class AgedLine
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public bool IsLettered { get; set; }
}
