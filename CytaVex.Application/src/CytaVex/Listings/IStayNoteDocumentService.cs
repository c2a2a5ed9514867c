// UNIQUE constructeur du mot de l'hôte/agence au séjour courte durée — rendu SERVEUR (le serveur
// fournit les octets, le client identifie l'usage ; aucun reconstructeur côté UI).

using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Listings;

/// <summary>
/// Only builder of the stay note, keyed by booking rather than by listing.
/// </summary>
public interface IStayNoteDocumentService
{
    /// <summary>
    /// Opens the stay note built by BuildAsync for the same booking.
    /// </summary>
    Task OpenAsync(Guid bookingId);
    Task<DocumentResult> BuildAsync(Guid bookingId);
}
