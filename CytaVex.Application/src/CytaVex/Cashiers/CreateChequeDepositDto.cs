/*
 * Input for a deposit slip: chosen movement ids, a date defaulting to today, and an optional bank
 * account.
 */
namespace CytaVex.Cashiers;

public sealed class CreateChequeDepositDto
{
    public List<Guid> CashierIds { get; set; } = new();

    public DateTime Date { get; set; } = DateTime.Today;

    public Guid? BankAccountId { get; set; }
}
