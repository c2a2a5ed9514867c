using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Listings;

/// <summary>Photos annonçables d'un listing + BANQUE PARTAGÉE par projet (« intégrer la banque »).
/// Les liens SourceFileId+Link sont la source de vérité : portail, dossier vendeur et
/// e-mail embarqué çlisent le même ordre.</summary>
public interface IListingPhotoService
{
    /// <summary>Photos du listing DANS L'ORDRE d'affichage (Order, puis Id) ; couverture d'abord.
    /// <paramref name="withContent"/> charge les octets (vignettes du studio) ; sinon
    /// juste les métadonnées (portail, compteurs).</summary>
    Task<List<ListingPhotoDto>> GetAsync(Guid listingId, bool withContent = false);

    /// <summary>Écrit l'ordre d'affichage = position dans la liste reçue (tous les rôles y compris
    /// couverture) ; ids étrangers ignorés.</summary>
    Task SetOrderAsync(Guid listingId, IReadOnlyList<Guid> fileIdsInOrder);

    /// <summary>Promeut en couverture : la photo actuelle descend à sa place visuelle.</summary>
    Task SetCoverAsync(Guid listingId, Guid fileId);
}
