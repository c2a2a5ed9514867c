using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Chantier;
using CytaVex.Company;

namespace CytaVex.Sav;

/// <summary>
/// Réserve (liste de levée de réserves) : un défaut constaté en réception provisoire et
/// levé avant la réception définitive, ou un constat SAV après livraison.
///
/// Ce n'est PAS une "tâche d'exploitation" exotique : la relance, le suivi des délais,
/// l'escalade et l'agenda existent déjà partout dans JaltaTor. Ce qui est spécifique à la
/// construction neuve, c'est : le DGD qui impose le recensement exhaustif, l'acte
/// CONTRADICTOIRE de réception provisoire, la non-séparation des réserves du procès-verbal,
/// et le fait qu'une réserve non levée à temps RETIENT LA GARANTIE FINANCIÈRE (10 % du prix).
///
/// Différé volontairement : l'identité visuelle du PDF de
/// process-verbal, et une entrée TACHES dédiée avec son propre affichage agenda.
/// </summary>
[Table("Reserves", Schema = "sav")]
public class Reserve : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Nombre de replanifications à partir duquel la réserve est signalée.
    /// </summary>
    public const int ReplanAlertThreshold = 3;

    [MaxLength(32)]
    public string Number { get; set; } = string.Empty;

    public Guid PropertyId { get; set; }

    /// <summary>Programme de l'emplacement, pour le suivi et la réunion mensuelle.</summary>
    public Guid? ProjectId { get; set; }

    [MaxLength(200)]
    public string PropertyLabel { get; set; } = string.Empty;

    public Guid? ClientId { get; set; }

    [MaxLength(200)]
    public string ClientName { get; set; } = string.Empty;

    /// <summary>Localisation physique du défaut (ex : "SdB principale, paroi douche").</summary>
    [MaxLength(200)]
    public string? Location { get; set; }

    [Required, MaxLength(2000)]
    public string Description { get; set; } = string.Empty;

    public ReserveSeverity Severity { get; set; }
    /// <summary>
    /// Only Open and Assigned count as open (see IsOpen).
    /// </summary>
    public ReserveStatus Status { get; set; }

    /// <summary>Date de levée planifiée. Le jumelage à l'agenda JaltaTor dépend de AgendaEntryId.</summary>
    public DateTime? PlannedDate { get; set; }

    /// <summary>
    /// Entreprise chargée de la levée : soit une entreprise du répertoire fournisseurs
    /// (paiement = facture fournisseur ordinaire), soit une équipe interne (AssignedTeam).
    /// </summary>
    public Guid? AssignedSupplierId { get; set; }

    [MaxLength(200)]
    public string? AssignedSupplierName { get; set; }

    [MaxLength(200)]
    public string? AssignedTeam { get; set; }

    /// <summary>Estimation du coût de levée, avant commande.</summary>
    public decimal? ProvisionalCost { get; set; }

    /// <summary>Bon de commande d'où provient le coût réel.</summary>
    public Guid? CostPurchaseOrderId { get; set; }

    /// <summary>Coût réel, constaté à réception du bon de commande émis à la levée.</summary>
    public decimal? ActualCost { get; set; }

    /// <summary>Photo d'état AVANT intervention (la levée sans photo avant n'est pas défendable).</summary>
    public Guid? BeforePhotoId { get; set; }

    /// <summary>Entrée JaltaTor créée à la levée (vue agenda/tâches du chef de chantier).</summary>
    public Guid? AgendaEntryId { get; set; }

    /// <summary>Nombre de replanifications : 3 déclenche une alerte.</summary>
    public int ReplanCount { get; set; }

    /// <summary>
    /// Text history of the planning, capped at 2000 characters.
    /// </summary>
    [MaxLength(2000)]
    public string? PlanHistory { get; set; }

    public DateTime? ResolvedDate { get; set; }

    [MaxLength(2000)]
    public string? ResolutionNote { get; set; }

    /// <summary>Constat contradictoire APRÈS levée. Un "levée" sans ce champ ne se clôture pas.</summary>
    public Guid? ResolutionPhotoId { get; set; }

    /// <summary>Pourquoi le maître d'ouvrage maintien la réserve (obligatoire, sinon l'entreprise conteste).</summary>
    [MaxLength(2000)]
    public string? RejectionReason { get; set; }

    public DateTime? RejectedAt { get; set; }

    /// <summary>
    /// La garantie financière de parfait achèvement n'est pas retenue pour cette réserve
    /// (accord explicite du maître d'ouvrage). La garantie ne se libère qu'à zéro réserve
    /// non levée OU ainsi renoncée : une réserve laissée ouverte sans ce drapeau la bloque.
    /// </summary>
    public bool IsWaived { get; set; }

    /// <summary>
    /// Type de garantie invoqué pour cette OSD, posé à sa levée pour que l'état de
    /// conformité puisse dire "hors garantie" ou "garantie X". Null = pas encore invoqué.
    /// </summary>
    public WarrantyKind? InvokedWarrantyKind { get; set; }

    /// <summary>Levée facturée hors du périmètre de la garantie invoquée (défaut d'utilisation).</summary>
    public bool IsOutOfWarranty { get; set; }

    [NotMapped]
    public bool IsOpen => Status is ReserveStatus.Open or ReserveStatus.Assigned;

    [NotMapped]
    public bool HasAssignee => AssignedSupplierId.HasValue || !string.IsNullOrWhiteSpace(AssignedTeam);

    /// <summary>
    /// Nombre de jours après la création au-delà duquel une réserve ouverte compte comme
    /// un retard. Une réserve bloquante est escaladée sur 7 jours, une réserve majeure sur
    /// 30 (règle métier issue du processus qualité du client)	- MaxValue pour les autres : pas
    /// d'alerte d'ancienneté.
    /// </summary>
    public static int AlertThresholdDays(ReserveSeverity severity) => severity switch
    {
        ReserveSeverity.Urgent => 7,
        ReserveSeverity.Major => 30,
        _ => int.MaxValue
    };

    /// <summary>
    /// Raised at three replans and stays raised, since nothing here lowers the count.
    /// </summary>
    [NotMapped]
    public bool IsReplanFlagged => ReplanCount >= ReplanAlertThreshold;

    /// <summary>
    /// La réserve est-elle en retard à la date donnée ? Elle doit être ouverte et avoir
    /// dépassé le délai propre à sa sévérité depuis sa création (la date de levée
    /// planifiée ne compte pas : un chantier libéré sur sa dernière réserve le même jour
    /// que son signalement ne doit pas y échapper). Seul le replanning répété
    /// (IsReplanFlagged) reste une alerte en aval.
    /// </summary>
    public bool IsOverdueOn(DateTime day)
    {
        // Closed reserves are never overdue, whatever their age.
        if (!IsOpen)
            return false;
        int threshold = AlertThresholdDays(Severity);
        // This early return also avoids date arithmetic with int.MaxValue.
        if (threshold == int.MaxValue)
            return false;
        // Whole calendar days, with time of day ignored and a strict comparison: an Urgent reserve
        // created on the 1st is overdue on the 9th but not on the 8th.
        return (day.Date - CreationTime.Date).Days > threshold;
    }
}
