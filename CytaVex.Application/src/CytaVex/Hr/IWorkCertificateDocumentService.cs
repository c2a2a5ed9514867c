// UNIQUE constructeur du certificat de travail (attestation) — rendu SERVEUR (le serveur fournit les octets).

using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Hr;

/// <summary>
/// Only builder of the work certificate; the server renders the bytes and callers never compose the
/// document themselves.
/// </summary>
public interface IWorkCertificateDocumentService
{
    Task<DocumentResult> BuildAsync(Guid employeeId);
    /// <summary>
    /// Opens the result of BuildAsync for the same employee.
    /// </summary>
    Task OpenAsync(Guid employeeId);
}
