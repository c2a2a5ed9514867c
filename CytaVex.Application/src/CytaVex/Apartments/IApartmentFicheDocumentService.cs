/*
 * Builds or opens the PDF fiche of an apartment by id.
 */
using CytaVex.Print.Documents;

namespace CytaVex.Apartments;

/// <summary>Fiche PDF d'un bien.</summary>
public interface IApartmentFicheDocumentService
{
    Task OpenAsync(Guid apartmentId);

    Task<DocumentResult> BuildAsync(Guid apartmentId);
}
