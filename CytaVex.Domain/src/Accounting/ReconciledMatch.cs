/*
 * Records one pairing between a ledger line (BookLineId) and a bank statement entry, which is
 * identified by a fingerprint string and stored with its date, amount, label and the time it was
 * matched.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Accounting;

[Table("ReconciledMatches", Schema = "accounting")]
public class ReconciledMatch : CompanyEntityBase<Guid>
{
    /// <summary>Compte bancaire comptable concerné; null = tous comptes.</summary>
    public Guid? BankAccountId { get; set; }

    /// <summary>Ligne du livre comptable rapprochée.</summary>
    public Guid BookLineId { get; set; }

    public DateTime StatementDate { get; set; }
    public decimal  Amount        { get; set; }

    /// <summary>
    /// Required rejects the empty default, so the fingerprint must be set before validation passes.
    /// </summary>
    [Required, MaxLength(300)]
    public string StatementFingerprint { get; set; } = string.Empty;

    [MaxLength(500)]
    public string StatementLabel { get; set; } = string.Empty;

    public DateTime MatchedAt { get; set; }
}
