using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Rentals;

/// <summary>
/// Avis d'échéance pour un mois donné d'un bail.
/// Généré à la création du bail (1ère occurrence) puis progressivement par le
/// cycle locatif. Sert au suivi qui paie et qui manque à chaque période.
/// </summary>
[Table("LeaseRents", Schema = "rentals")]
public class LeaseRent : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Foreign key to the lease this notice bills; every notice belongs to exactly one lease.
    /// </summary>
    public Guid LeaseId { get; set; }
    public Lease? Lease { get; set; }

    /// <summary>
    /// Mois de référence de l'avis (premier jour de chaque mois).
    /// </summary>
    public DateTime Period { get; set; }

    /// <summary>Date à laquelle le locataire doit payer.</summary>
    public DateTime DueDate { get; set; }

    /// <summary>Montant TTC dû ce mois-ci.</summary>
    public decimal Amount { get; set; }

    /// <summary>Montant encaissé à ce jour (snapshot mis à jour par le cycle).</summary>
    public decimal PaidAmount { get; set; }

    /// <summary>Solde restant à encaisser (Amount - PaidAmount).</summary>
    public decimal Remaining => Amount - PaidAmount;

    /// <summary>
    /// Status is stored separately from PaidAmount, so setting one does not update the other.
    /// </summary>
    public RentStatus Status { get; set; }

    /// <summary>Vrai si cet avis ne couvre pas un mois complet (1ère ou dernière occurrence).</summary>
    public bool IsProrated { get; set; }

    /// <summary>
    /// Stays null until a payment is recorded against this notice.
    /// </summary>
    public DateTime? PaidAt { get; set; }

    /// <summary>Mois couverts par le paiement.</summary>
    public int MonthsCovered { get; set; } = 1;

    /// <summary>
    /// Nullable: left empty when no cashier is tied to the payment.
    /// </summary>
    public Guid? CashierId { get; set; }
}
