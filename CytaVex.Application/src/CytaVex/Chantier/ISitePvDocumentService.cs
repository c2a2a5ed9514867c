/*
 * Builds or opens the document of one site PV by id.
 */
using CytaVex.Print.Documents;

namespace CytaVex.Chantier;

public interface ISitePvDocumentService
{
    Task OpenAsync(Guid pvId);
    Task<DocumentResult> BuildAsync(Guid pvId);
}
