using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Crm;

namespace CytaVex.Rentals;

/// <summary>
/// Contrat de location : locataire + bien + durée + loyers + dépôt. Le modèle
/// miroir d'un Contract de vente, côté location.
/// </summary>
[Table("Leases", Schema = "rentals")]
public class Lease : CompanyEntityBase<Guid>
{
    // N° d'ordre par entreprise (DraviLix « Numéro »). Atomique via le token.
    public string Number { get; set; } = string.Empty;

    public Guid TenantId { get; set; }

    // Libellé du locataire « PRENOM NOM » figé à l'enregistrement (DraviLix).
    public string TenantName { get; set; } = string.Empty;

    // Type de bien loué (Apartment/Local/Parking...). « Autre » s'il n'est pas une unité.
    public string PropertyKind { get; set; }

    // L'unité immobilière concrète ('Unit' : Apartment/Local/Parking) si le bien
    // provient d'une vente/réservation rattachée, sinon null.
    public Guid? PropertyId { get; set; }

    // Annonce cytaVex à l'origine de la location, si applicable.
    public Guid? ListingId { get; set; }

    // Libellé du bien « Immeuble - App » figé à l'enregistrement (DraviLix).
    public string PropertyLabel { get; set; } = string.Empty;

    public DateTime StartDate { get; set; }
    public int DurationMonths { get; set; }

    // EndDate = StartDate + DurationMonths − 1 jour (DraviLix : CalcDate).
    public DateTime EndDate => StartDate.AddMonths(DurationMonths).AddDays(-1);

    public decimal MonthlyRent { get; set; }
    public decimal MonthlyCharges { get; set; }

    public RentPeriodicity Periodicity { get; set; }

    /// <summary>
    /// Deposit counted in months of rent, and possibly fractional; DepositAmount is stored on its
    /// own.
    /// </summary>
    public decimal DepositMonths { get; set; }
    public decimal DepositAmount { get; set; }

    // État du dépôt en fin de bail (DraviLix btnDepotRetenu) :
    //   Pending = « En cours », dépôt encaissé tant que le bail est ouvert.
    //   Restituted = « Restitué », solde reversé au locataire (remboursement).
    //   Retained = « Retenu », acquis au bailleur (produit constaté d'avance).
    public DepositOutcome DepositOutcome { get; set; }
    // Motif et date de la décision, pour le justificatif de restitution.
    public string? DepositNote { get; set; }
    public Guid? DepositCashierId { get; set; }
    public DateTime? DepositSettledAt { get; set; }

    public decimal? AnnualIndexationPercent { get; set; }
    public bool ExitMonthInFull { get; set; }

    // Jour du mois d'échéance (1-31) : le premier loyer est dû ce jour du mois
    // suivant l'entrée dans les lieux ; les suivants suivent la périodicité.
    public int DueDayOfMonth { get; set; } = 1;

    // Échéancier : un loyer par terme, généré à l'activation. La facturation
    // locative est pilotée par ces lignes (LeaseRent), pas par un bouton manuel.
    public List<LeaseRent> Rents { get; set; } = [];

    // -- Cycle de vie -------------------------------------------------
    public LeaseStatus Status { get; set; }
    public DateTime? ActivatedAt { get; set; }

    // Congé (DraviLix §D) : le locataire signifie, le préavis idF court, le
    // bail s'achève à l'effectivité. TerminationReason garde le libellé
    // d'origine (« Violation des clauses du bail (destruction, insalubrité) »)
    // et le bloc « Clauses particulières » du congé.
    public DateTime? NoticeReceivedAt { get; set; }
    public DateTime? NoticeEffectiveAt { get; set; }
    public DateTime? TerminatedAt { get; set; }
    public string? TerminationReason { get; set; }

    // Renouvellement : un nouveau bail issu de celui-ci (l'original passe Renewed).
    public Guid? RenewedFromLeaseId { get; set; }

    // Read by the semantic cards (SemanticCardsService): the same values under the card's names, and
    // what has been paid and the owner's and project's names kept with the lease.
    public decimal Amount => MonthlyRent;
    public DateTime DateFrom => StartDate;
    public DateTime DateTo => EndDate;
    public LeaseStatus LeaseStatus => Status;
    public RentPeriodicity PaymentPeriod => Periodicity;
    public string ApartmentNo => PropertyLabel;
    [NotMapped] public decimal TotalPaidAmount { get; set; }
    [NotMapped] public string? OwnerName { get; set; }
    [NotMapped] public string? ProjectName { get; set; }
}
