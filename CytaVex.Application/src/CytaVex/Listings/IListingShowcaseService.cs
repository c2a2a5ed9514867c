// UNIQUE constructeur de la brochure publicitaire d'un bien publiable — rendu SERVEUR (le serveur
// fournit les octets, le client identifie l'usage ; aucun reconstructeur côté UI).

using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Listings;

public interface IListingShowcaseService
{
    /// <summary>
    /// Only builder of the showcase brochure; the server renders the bytes.
    /// </summary>
    Task<DocumentResult> BuildAsync(Guid listingId);
    /// <summary>
    /// Opens the brochure that BuildAsync produces for the same listing.
    /// </summary>
    Task OpenAsync(Guid listingId);

    /// <summary>Contenu tout prêt pour la publication : description rédigée depuis les fiches,
    /// coordonnées du mandat courant, photos du bien en octets. Null si listing inconnu OU refus
    /// vérifié par la porte de publicité — même passage que la vitrine imprimée.</summary>
    Task<PublicationBundleDto> BuildBundleAsync(Guid listingId, int maxPhotos = 12);
}
