using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Accounting;

/// <summary>
/// A ledger account of the company's chart (code and name), under an optional parent account.
/// </summary>
[Table("Accounts")]
public class Account : CompanyEntityBase<Guid>
{
    [Required, MaxLength(20)]
    public string Code { get; set; }

    [Required, MaxLength(200)]
    public string Name { get; set; }

    public AccountType Type { get; set; }

    public Guid? ParentId { get; set; }
}
