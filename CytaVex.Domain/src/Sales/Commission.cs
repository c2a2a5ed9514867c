using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Crm;

namespace CytaVex.Sales;

[Table("Commissions", Schema = "sales")]
public class Commission : CompanyEntityBase<Guid>
{
    public PropertyKind PropertyKind { get; set; }
    public Guid PropertyId { get; set; }
    /// <summary>Le client acquéreur, repris de la réservation/vente.</summary>
    public Guid ClientId { get; set; }

    /// <summary>Identité du commercial figée à la génération.</summary>
    public long? SellerUserId { get; set; }
    [System.ComponentModel.DataAnnotations.StringLength(300)]
    public string PropertyLabel { get; set; } = string.Empty;
    [System.ComponentModel.DataAnnotations.StringLength(200)]
    public string ClientName { get; set; } = string.Empty;

    /// <summary>Justification saisie lors d'une transmission à un autre commercial (L7.11).</summary>
    [System.ComponentModel.DataAnnotations.StringLength(500)]
    public string? SellerChangeReason { get; set; }
    /// <summary>Montant de la vente sur lequel le pourcentage s'applique.</summary>
    public decimal Base { get; set; }
    public decimal Percent { get; set; }
    /// <summary>Montant fixe en DA : s'il est présent il prime sur le pourcentage.</summary>
    public decimal? FixedAmount { get; set; }
    /// <summary>
    /// The figure actually owed: FixedAmount when present, otherwise Base × Percent / 100, so
    /// 10,000,000 at 2 gives 200,000.
    /// </summary>
    public decimal Amount { get; set; }
    public CommissionStatus Status { get; set; }

    public DateTime? ValidatedAt { get; set; }
    public DateTime? PaidAt { get; set; }

    public Guid? JournalEntryId { get; set; }
    /// <summary>
    /// Set when a posted commission is reversed; the original JournalEntryId stays in place.
    /// </summary>
    public Guid? ReversalEntryId { get; set; }
}
