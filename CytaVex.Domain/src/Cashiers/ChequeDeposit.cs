using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Cashiers;

/// <summary>
/// Remise de chèques : the cheques on hand handed to the bank on one slip.
/// </summary>
[Table("ChequeDeposits", Schema = "cashiers")]
public class ChequeDeposit : CompanyEntityBase<Guid>
{
    [MaxLength(50)]
    public string? Number { get; set; }

    public DateTime Date { get; set; }

    public Guid? BankAccountId { get; set; }

    [MaxLength(200)]
    public string? BankLabel { get; set; }

    public int ChequeCount { get; set; }

    public decimal Total { get; set; }

    /// <summary>When the bank credited the slip; null while it waits.</summary>
    public DateTime? CreditedAt { get; set; }
}
