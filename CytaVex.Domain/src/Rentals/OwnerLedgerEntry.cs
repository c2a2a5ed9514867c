using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Rentals;

/// <summary>
/// One row per movement on an owner's account; the balance is always recomputed from the rows,
/// never stored.
/// </summary>
[Table("OwnerLedgerEntries", Schema = "rentals")]
public class OwnerLedgerEntry : CompanyEntityBase<Guid>
{
    public Guid OwnerId { get; set; }

    public Guid? ListingId { get; set; }

    public Guid? LeaseId { get; set; }

    /// <summary>
    /// Set when the entry comes from a collected rent notice, linking the credit back to it.
    /// </summary>
    public Guid? LeaseRentId { get; set; }

    /// <summary>Date de l'écriture dans le compte (d'encaissement pour un loyer).</summary>
    public DateTime Date { get; set; }

    /// <summary>Mois couvert (le 1er de chaque mois) — pour regrouper les virements.</summary>
    public DateTime? Period { get; set; }

    public OwnerLedgerKind Kind { get; set; }

    /// <summary>Toujours positif – le signe vient de <see cref="Kind"/>.</summary>
    public decimal Amount { get; set; }

    /// <summary>Nom du propriétaire sur le relevé.</summary>
    [MaxLength(200)]
    public string OwnerName { get; set; } = string.Empty;

    /// <summary>Libellé du logement concerné.</summary>
    [MaxLength(200)]
    public string ListingName { get; set; } = string.Empty;

    /// <summary>Taux de commission figé à la comptabilisation (audit).</summary>
    public decimal FeePercent { get; set; }

    /// <summary>
    /// Nullable links: a manual entry may have no mandate or cashier.
    /// </summary>
    public Guid? MandateId { get; set; }

    public Guid? CashierId { get; set; }

    [MaxLength(300)]
    public string? Label { get; set; }

    /// <summary>
    /// Only Credit adds to the balance; every other kind subtracts, so a new credit-like kind must
    /// be added to this switch.
    /// </summary>
    [NotMapped]
    public decimal SignedAmount => Kind switch
    {
        OwnerLedgerKind.Credit => Amount,
        _ => -Amount
    };

    /// <summary>Solde du compte : somme signée du journal.</summary>
    public static decimal Balance(IEnumerable<OwnerLedgerEntry> entries)
        => entries.Sum(entry => entry.SignedAmount);

    /// <summary>Commission sur un encaissement, arrondie comme à l'affichage.</summary>
    public static decimal FeeOn(decimal collected, decimal feePercent)
        => feePercent <= 0
            ? 0
            : Math.Round(collected * feePercent / 100, 2, MidpointRounding.AwayFromZero);
}
