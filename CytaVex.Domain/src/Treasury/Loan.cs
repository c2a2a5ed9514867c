using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Treasury;

/// <summary>
/// Prêt bancaire d'un promoteur. Découle d'un financement externe (crédit
/// promoteur) qui sert à établir l'échéancier d'amortissement, et l'EMPRUNT
/// contractuel du compte 162 si l'entreprise choisit de l'inscrire ainsi.
/// </summary>
[Table("Loans")]
public class Loan : CompanyEntityBase<Guid>
{
    [Required, MaxLength(200)]
    public string Label { get; set; } = string.Empty;

    [MaxLength(200)]
    public string? BankName { get; set; }

    /// <summary>Compte bancaire qui reçoit les fonds (auto-virement de remise).</summary>
    public Guid? BankAccountId { get; set; }

    /// <summary>Capital emprunté (montant en principal).</summary>
    public decimal Principal { get; set; }

    /// <summary>Taux annuel d'intérêt nominal en pourcentage (ex. 7.5).</summary>
    public decimal AnnualRatePercent { get; set; }

    /// <summary>Durée d'amortissement en mois HORS différé (ex. 240 = 20 ans).</summary>
    public int DurationMonths { get; set; }

    /// <summary>Différé en mois (partiel ou total ; 0 sans différé).</summary>
    public int DeferralMonths { get; set; }

    public LoanDeferralKind DeferralKind { get; set; }
    public DateTime StartDate { get; set; }

    [MaxLength(2000)]
    public string? Guarantees { get; set; }

    [MaxLength(2000)]
    public string? Notes { get; set; }

    public LoanStatus Status { get; set; }

    /// <summary>
    /// Mode d'impact du dernier remboursement anticipé. Null tant qu'aucun
    /// remboursement anticipé n'a été saisi.
    /// </summary>
    public LoanEarlyRepaymentEffect? EarlyRepaymentEffect { get; set; }
}

/// <summary>
/// Remboursement anticipé d'un prêt. Le compte-rendu à la clôture du
/// remboursement liste les remboursements anticipés qui ont réduit la
/// mensualité avant remboursement.
/// </summary>
[Table("LoanEarlyRepayments")]
public class LoanEarlyRepayment : CompanyEntityBase<Guid>
{
    public Guid LoanId { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}
