using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Treasury;

/// <summary>
/// Virement interne entre deux comptes bancaires de l'ENTREPRISE (ex. situation
/// lundi : BNP vers CCP, 500 000 DA). Le solde d'un compte vit dans les
/// ÉCRITURES comptables : le virement passe donc par une écriture 531
/// (Banque & CCP). Le move-line 531 au débit d'un compte et celui au crédit
/// de l'autre sont conformes au PCN. La suppression du virement contre-passe
/// via une écriture miroir datée d'aujourd'hui, jamais d'écraser le passé.
/// </summary>
[Table("InternalTransfers", Schema = "treasury")]
public class InternalTransfer : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Debit and credit postings live in the linked journal entry; this row holds the transfer
    /// details and the link to it.
    /// </summary>
    public DateTime Date { get; set; }
    public Guid FromBankAccountId { get; set; }
    public Guid ToBankAccountId { get; set; }
    public decimal Amount { get; set; }

    [MaxLength(300)]
    public string? Note { get; set; }

    /// <summary>Écriture comptable 531 au débit du vers, au crédit du de.</summary>
    public Guid? JournalEntryId { get; set; }

    [MaxLength(32)]
    public string Number { get; set; } = string.Empty;

    /// <summary>
    /// A cancelled transfer keeps its row and its original date; CancelledAt records when the
    /// reversal happened.
    /// </summary>
    public bool IsCancelled { get; set; }
    public DateTime? CancelledAt { get; set; }
}
