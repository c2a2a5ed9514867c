using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Treasury;

/// <summary>
/// Compte bancaire géré par le service TRÉSORERIE : journal des chèques
/// (mouvements), certifications bancaires et solde consolidé par compte, avec
/// alerte solde bas. Adossé au COMPTE COMPTABLE existant : ce n'est pas une
/// seconde comptabilité, c'est le poste de gestion de cash que la comptabilité
/// revendique déjà. Multi-société : chaque banque est propre à une entreprise.
/// </summary>
[Table("BankAccounts", Schema = "treasury")]
public class BankAccount : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Label is the only required text; bank name, agency and RIB may stay null.
    /// </summary>
    [Required, MaxLength(100)]
    public string Label { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? BankName { get; set; }

    [MaxLength(100)]
    public string? Agency { get; set; }

    [MaxLength(40)]
    public string? Rib { get; set; }

    /// <summary>Compte comptable 512xxx adossé à ce compte bancaire.</summary>
    public Guid AccountingAccountId { get; set; }

    /// <summary>Seuil d'alerte solde bas (null = pas d'alerte). En PME il est rare.</summary>
    public decimal? LowBalanceThreshold { get; set; }

    /// <summary>Compte par défaut pour les remises de chèques.</summary>
    public bool IsDefaultForCheques { get; set; }

    /// <summary>Compte par défaut pour les virements clients (rapprochement).</summary>
    public bool IsDefaultForTransfers { get; set; }

    /// <summary>
    /// New accounts start active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
