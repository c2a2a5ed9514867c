/*
 * Holds one year's accounting export as a file name, column headers and text rows, plus the entry
 * count and debit and credit totals.
 */
namespace CytaVex.Accounting;

public sealed class AccountingExportDto
{
    public int Year { get; set; }
    public string FileName { get; set; } = string.Empty;
    public IReadOnlyList<string> Columns { get; set; } = Array.Empty<string>();
    public List<IReadOnlyList<string>> Rows { get; set; } = new();
    public int EntryCount { get; set; }
    public decimal TotalDebit { get; set; }
    public decimal TotalCredit { get; set; }
    /// <summary>
    /// Uses exact decimal equality, so any difference at all makes the export unbalanced.
    /// </summary>
    public bool IsBalanced => TotalDebit == TotalCredit;
}
