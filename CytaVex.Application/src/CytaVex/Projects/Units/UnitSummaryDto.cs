using CytaVex.Cashiers;

namespace CytaVex.Projects.Units;

/// <summary>
/// Lecture unique d'un lot, qu'il soit appartement ou local : fiche, modal, erreurs
/// de paiement sur place, solde à l'acte de vente. <c>Kind</c> dit lequel des deux —
/// il ne doit jamais servir à recomposer un <c>Apartment</c>/<c>Local</c> à partir de
/// l'<c>Id</c>, qui reste un identifiant unique tous types confondus.
/// </summary>
public sealed class UnitSummaryDto
{
    /// <summary>
    /// Id is unique across kinds, so Kind only tells which one it is and is never combined with Id
    /// to find the lot.
    /// </summary>
    public CashierPropertyType Kind { get; set; }

    public Guid Id { get; set; }
    public Guid? ProjectId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public decimal Paid { get; set; }
    /// <summary>
    /// Negative when more has been paid than the price, for example Price 100000 and Paid 120000
    /// give -20000.
    /// </summary>
    public decimal Outstanding => Price - Paid;

    /// <summary>Terme 5 : loyer, charges, indexation — renseigné pour un local.</summary>
    public RentalFigures Rental { get; set; }

    /// <summary>
    /// Le statut du lot, pour le filet de sécurité devant l'encaissement :
    /// le cycle du lot. Renseigné seulement après
    /// une recherche qui a trouvé le lot ; sinon il garde sa valeur par défaut.
    /// </summary>
    public Status Status { get; set; }

    /// <summary>
    /// L'acquéreur du lot s'il est réservé/vendu — <c>null</c> autrement, y compris
    /// quand le lot n'a pas été trouvé (cf. <see cref="Status"/>). Permet de
    /// contrôler <c>TakenByOtherClient</c> dès le premier paiement, avant qu'aucun
    /// encaissement n'ait encore persisté l'identifiant.
    /// </summary>
    public Guid? ClientId { get; set; }

    /// <summary>Pour l'affichage / les ComboBox — <c>Nom — Projet</c>.</summary>
    public string Label => string.IsNullOrWhiteSpace(ProjectName) ? Name : $"{Name} — {ProjectName}";
}

/// <summary>The rent of a let unit (rent plus charges a month) and what its leases owe today.</summary>
public sealed record RentalFigures(decimal Monthly, decimal Overdue);
