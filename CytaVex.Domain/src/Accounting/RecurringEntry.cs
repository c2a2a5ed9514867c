using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Accounting;

/// <summary>
/// Modèle d'écriture récurrente : loyer appelé, charge trimestrielle.
/// Le modèle porte les comptes de débit/crédit ; chaque exécution matérialise
/// une écriture datée dans le livre, idempotent par mois (RecurringEntryId × Month).
/// </summary>
[Table("RecurringEntries", Schema = "acc")]
public class RecurringEntry : CompanyEntityBase<Guid>
{
    [Required]
    public string Label { get; set; } = null!;

    /// <summary>
    /// The template holds both sides of the entry; each run debits the first account and credits
    /// the second for Amount.
    /// </summary>
    public Guid DebitAccountId  { get; set; }
    public Guid CreditAccountId { get; set; }

    /// <summary>Jour du mois (1-28 pour éviter les bornes 29/30/31).</summary>
    public int DayOfMonth { get; set; } = 1;

    [Required]
    public decimal Amount { get; set; }

    /// <summary>
    /// New templates start active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
