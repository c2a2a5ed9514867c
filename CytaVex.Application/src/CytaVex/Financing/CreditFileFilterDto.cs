/*
 * Filter criteria whose nullable ids and status can be left unset, while StaleOnly defaults to
 * false.
 */
namespace CytaVex.Financing;

public sealed class CreditFileFilterDto
{
    public Guid? BankId { get; set; }
    public CreditFileStatus? Status { get; set; }
    public Guid? ClientId { get; set; }
    public Guid? ApartmentId { get; set; }
    public bool StaleOnly { get; set; }
}
