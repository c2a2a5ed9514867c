using CytaVex.Domain;

namespace CytaVex.Finance;

/// <summary>
/// A bank account of the salesman or of a supplier.
/// </summary>
public class BankAccount : FullAuditedEntity<Guid>
{
    /// <summary>
    /// Every field is optional, so an account may be recorded before its details are known.
    /// </summary>
    public string? BankName { get; set; }
    public string? BankAddress { get; set; }
    public string? AccountName { get; set; }
    public string? AccountNumber { get; set; }

    /// <summary>
    /// The supplier owning the account. NULL = the salesman's own account.
    /// </summary>
    public Guid? SupplierId { get; set; }
}
