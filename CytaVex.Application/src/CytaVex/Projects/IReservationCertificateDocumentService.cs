// UNIQUE constructeur du certificat de réservation numérique (la réservation engage : ce document,
// OBLIGATOIRE, est remis au client). Composition pure — le serveur fournit les octets.

using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Projects;

public interface IReservationCertificateDocumentService
{
    /// <summary>
    /// Only builder of the reservation certificate, which must be handed to the client; the unit is
    /// given as a kind string plus an id.
    /// </summary>
    Task<DocumentResult> BuildAsync(string unitKind, Guid unitId);
    Task OpenAsync(string unitKind, Guid unitId);
}
