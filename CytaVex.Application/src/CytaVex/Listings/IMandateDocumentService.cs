// UNIQUE constructeur du mandat numérique vendeur (chaîne Document ← IDocumentService ← Pipeline,
// via un type registré actif = ListingMandate, comme ListingMandateDto figé avant l'implémentation).

using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Listings;

public interface IMandateDocumentService
{
    /// <summary>
    /// Opens the seller mandate document built by BuildAsync for the same mandate id.
    /// </summary>
    Task OpenAsync(Guid mandateId);
    /// <summary>
    /// Builds from the mandate id, through the registered ListingMandate document type.
    /// </summary>
    Task<DocumentResult> BuildAsync(Guid mandateId);
}
