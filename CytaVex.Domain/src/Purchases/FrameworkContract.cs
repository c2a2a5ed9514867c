using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Purchases;

#region FrameworkContract

/// <summary>
/// Marche cadre : contrat-cadre avec un fournisseur pour des commandes recurrentes
/// dans la limite d'un plafond.
/// </summary>
[Table("FrameworkContracts")]
public class FrameworkContract : CompanyEntityBase<Guid>
{
    /// <summary>Numero du marche (ex: MC-2026-0001).</summary>
    [MaxLength(32)]
    public string Number { get; set; } = string.Empty;

    /// <summary>Fournisseur du marche (reference par Id).</summary>
    public Guid SupplierId { get; set; }

    /// <summary>Nom du fournisseur (denormalise pour affichage rapide).</summary>
    [MaxLength(200)]
    public string SupplierName { get; set; } = string.Empty;

    /// <summary>Objet du marche.</summary>
    [Required, MaxLength(300)]
    public string Subject { get; set; } = string.Empty;

    /// <summary>Plafond HT du marche.</summary>
    public decimal Ceiling { get; set; }

    /// <summary>
    /// This is a non-nullable DateTime, so if it is never set it holds DateTime.MinValue rather
    /// than null. Treat that value as unset when filtering by date.
    /// </summary>
    public DateTime StartDate { get; set; }
    /// <summary>
    /// Null is allowed. Nothing here requires EndDate to fall after StartDate, so code reading both
    /// must handle a missing or inverted range.
    /// </summary>
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// MaxLength is applied by validation and schema mapping, not by the setter. A longer string
    /// stays in memory until it is validated or saved.
    /// </summary>
    [MaxLength(2000)]
    public string? Notes { get; set; }

    /// <summary>
    /// A new contract starts as Active as soon as it is created. Nothing in this class compares
    /// Status with StartDate, EndDate or spending against Ceiling, so expiry or exhaustion only
    /// shows up if other code changes Status.
    /// </summary>
    public FrameworkContractStatus Status { get; set; } = FrameworkContractStatus.Active;
}

#endregion FrameworkContract

#region SupplierEvaluation

/// <summary>
/// Evaluation d'un fournisseur (delais, qualite, prix).
/// </summary>
[Table("SupplierEvaluations")]
public class SupplierEvaluation : CompanyEntityBase<Guid>
{
    /// <summary>
    /// This is matched only by Guid, with no navigation property. A stale id is not caught by this
    /// class.
    /// </summary>
    public Guid SupplierId { get; set; }
    /// <summary>
    /// This is optional, so an evaluation can rate a supplier in general without pointing at a
    /// specific purchase order. Queries grouping by order must allow for null.
    /// </summary>
    public Guid? PurchaseOrderId { get; set; }

    /// <summary>
    /// Nothing here limits the three scores to 0-5, so the range has to be checked by callers.
    /// Overall divides by 3.0, not 3, so it keeps fractions and is not rounded. For example, scores
    /// 5, 4 and 4 give 13 / 3.0 = 4.333..., and integer division would have given 4. Out-of-range
    /// scores flow straight into that average.
    /// </summary>
    public DateTime Date { get; set; }

    /// <summary>Score sur 5 : delai de livraison.</summary>
    public int DelayScore { get; set; }

    /// <summary>Score sur 5 : qualite.</summary>
    public int QualityScore { get; set; }

    /// <summary>Score sur 5 : prix.</summary>
    public int PriceScore { get; set; }

    /// <summary>
    /// As with Notes, the 1000 limit only takes effect through validation or the database column,
    /// not when the property is assigned.
    /// </summary>
    [MaxLength(1000)]
    public string? Comment { get; set; }

    /// <summary>Score global (moyenne des criteres).</summary>
    [NotMapped]
    public double Overall => (DelayScore + QualityScore + PriceScore) / 3.0;
}

#endregion SupplierEvaluation

#region WorkSituation

/// <summary>
/// Situation de travaux : appel d'avancement pour une commande.
/// </summary>
[Table("WorkSituations", Schema = "purchases")]
public class WorkSituation : CompanyEntityBase<Guid>
{
    #region PurchaseOrder

    /// <summary>
    /// Commande a laquelle est rattachee cette situation.
    /// </summary>
    public Guid PurchaseOrderId { get; set; }

    /// <summary>
    /// Commande de travaux.
    /// </summary>
    public virtual PurchaseOrder PurchaseOrder { get; set; } = null!;

    #endregion PurchaseOrder

    #region Core

    /// <summary>
    /// Numero d'ordre de la situation (1, 2, 3...). 
    /// Les situations rectificatives partagent le numero de la situation qu'elles rectifient.
    /// </summary>
    public int Number { get; set; }

    /// <summary>
    /// Date de la situation.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Now.Date;

    /// <summary>
    /// Taux d'avancement cumule en pourcentage (0-100).
    /// </summary>
    public decimal CumulativePercent { get; set; }

    /// <summary>
    /// Si vrai, cette situation est rectificative : elle corrige une erreur validee 
    /// sur une situation precedente du meme numero. Son montant peut etre negatif.
    /// </summary>
    public bool IsRectificative { get; set; }

    /// <summary>
    /// Motif de la situation rectificative.
    /// </summary>
    [StringLength(500)]
    public string? Reason { get; set; }

    #endregion Core

    #region Amounts

    /// <summary>
    /// Total cumule des montants HT valorises 
    /// = somme de toutes situations validees + courante.
    /// </summary>
    public decimal CumulativeAmount { get; set; }

    /// <summary>
    /// Montant HT de la situation.
    /// Pour une situation normale = valeur du complement (CumulativeAmount - deja valorise).
    /// Pour une situation rectificative = delta signe (peut etre negatif).
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// TVA sur Amount.
    /// </summary>
    public decimal VatAmount { get; set; }

    /// <summary>
    /// Retenue de garantie.
    /// </summary>
    public decimal Retention { get; set; }

    /// <summary>
    /// Net a payer = Amount + VatAmount - Retention. Peut etre negatif pour rectificative.
    /// </summary>
    public decimal NetPayable { get; set; }

    /// <summary>
    /// Montant TTC de la situation = Amount + VatAmount, ce que les factures fournisseur couvrent.
    /// </summary>
    [NotMapped]
    public decimal AmountInclTax => Amount + VatAmount;

    #endregion Amounts

    #region Status

    /// <summary>
    /// Etat de validation.
    /// </summary>
    public WorkSituationStatus Status { get; set; } = WorkSituationStatus.Draft;

    /// <summary>
    /// Date de validation (renseignee quand Status = Validated).
    /// </summary>
    public DateTime? ValidatedAt { get; set; }

    /// <summary>
    /// Ecriture comptable generee a la validation.
    /// </summary>
    public Guid? JournalEntryId { get; set; }

    #endregion Status

    #region Bills
    /// <summary>
    /// Montant TTC de cette situation couvert par des factures fournisseur.
    /// </summary>
    public decimal InvoicedByBillsAmount { get; set; }

    /// <summary>
    /// Reste a facturer (TTC) cette situation pour etre 100 % couverte par des factures fournisseur.
    /// </summary>
    [NotMapped]
    public decimal RemainingToBill => AmountInclTax - InvoicedByBillsAmount;

    /// <summary>
    /// Situation entierement facturee (validee + reste a facturer <= 0).
    /// </summary>
    [NotMapped]
    public bool IsFullyBilled =>
        Status == WorkSituationStatus.Validated
        && RemainingToBill <= 0m;

    #endregion Bills
}

#endregion WorkSituation

#region Join InvoiceSituation
/// <summary>
/// Association N-N entre factures fournisseur et situations de travaux.
/// Une facture peut couvrir plusieurs situations ; une situation peut etre facturee par plusieurs factures.
/// </summary>
[Table("InvoiceSituations", Schema = "purchases")]
public class InvoiceSituationLink : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Identifiant de la facture fournisseur.
    /// </summary>
    public Guid InvoiceId { get; set; }

    /// <summary>
    /// Identifiant de la situation de travaux associee.
    /// </summary>
    public Guid WorkSituationId { get; set; }

    /// <summary>
    /// Montant de cette situation couvert par cette facture.
    /// </summary> 
    public decimal Amount { get; set; }
}
#endregion Join InvoiceSituation
