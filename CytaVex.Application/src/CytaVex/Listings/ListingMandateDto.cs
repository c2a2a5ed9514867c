using CytaVex.Domain;

namespace CytaVex.Listings;

/// <summary>
/// Le mandat vu de l'écran de la fiche d'un bien : la période effective plutôt
/// que la durée, et l'alerte d'ores et déjà calculée — chaque consommateur
/// trancherait l'échéance autrement, ce ne serait plus la même alerte.
/// </summary>
public sealed class ListingMandateDto : IHasConcurrencyToken
{
    public byte[]? RowVersion { get; set; }
    public Guid Id { get; set; }
    public Guid ListingId { get; set; }
    public Guid OwnerId { get; set; }
    public ListingMandateKind Kind { get; set; }
    public DateTime StartDate { get; set; }
    public int DurationMonths { get; set; }

    /// <summary>
    /// The effective end of the mandate, derived from the start and the duration, so screens never
    /// redo the month arithmetic.
    /// </summary>
    public DateTime LastDay { get; set; }

    public decimal FeePercent { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Set once the mandate is ended early; null while it runs to its term.
    /// </summary>
    public DateTime? TerminatedAt { get; set; }
    public string? TerminationReason { get; set; }
    public string Number { get; set; } = string.Empty;
    public string ListingName { get; set; } = string.Empty;
    public string OwnerName { get; set; } = string.Empty;

    /// <summary>Le mandat lie aujourd'hui — celui que les tarifs appliquent.</summary>
    public bool IsCurrent { get; set; }

    /// <summary>Les jours qu'il reste ; négatif quand le mandat a déjà échu.</summary>
    public int DaysLeft { get; set; }

    /// <summary>
    /// Computed once on the server so every screen shows the same alert instead of each judging the
    /// deadline its own way.
    /// </summary>
    public bool IsExpiringSoon { get; set; }
}
