namespace CytaVex.Treasury;

/// <summary>The facts of one month the treasury report quotes.</summary>
public class TreasuryMonthlyFactsDto
{
    public int Year { get; set; }
    public int Month { get; set; }
    public List<MonthlyFactDto> Facts { get; set; } = new();
}

public class MonthlyFactDto
{
    public string Key { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string Text { get; set; } = string.Empty;
    public string SourceLabelKey { get; set; } = string.Empty;
}
