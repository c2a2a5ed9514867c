using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Listings;

/// <summary>Disponibilité NOTE PAR NOTE : le cœur de la location courte durée. Un listing
/// est indisponible la nuit du check-in jusqu'à la nuit du check-out (départ le matin).
/// La source de vérité est <see cref="NightlyAvailability.State"/> — l'UI ne fait qu'appeler.</summary>
public interface IListingAvailabilityService
{
    /// <summary>Disponibilité de UNE nuit (par défaut aujourd'hui).</summary>
    Task<NightlyAvailability> AtAsync(Guid listingId, DateTime? day = null);

    /// <summary>Disponibilité de N listings à la MÊME nuit, en UNE requête (pas de N+1 :
    /// la grille de l'espace académie éclaire toutes ses cartes en un appel).</summary>
    Task<IReadOnlyDictionary<Guid, NightlyAvailability>> AtAsync(
        IReadOnlyCollection<Guid> listingIds, DateTime? day = null);
}
