/*
 * A cheque offered for deposit, with its amount, bank, number, optional due date and precomputed
 * days-to-due and overdue flags.
 */
namespace CytaVex.Cashiers;

public sealed class DepositableChequeDto
{
    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public string BankName { get; set; }
    public string ChequeNumber { get; set; }
    public DateTime? DueDate { get; set; }
    public string Comment { get; set; } = string.Empty;
    public int? DaysUntilDue { get; set; }
    public bool IsOverdue { get; set; }
}
