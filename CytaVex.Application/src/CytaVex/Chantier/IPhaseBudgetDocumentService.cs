/*
 * Builds or opens the phase-budget document for a site carrier.
 */
using CytaVex.Carriers;
using CytaVex.Print.Documents;

namespace CytaVex.Chantier;

public interface IPhaseBudgetDocumentService
{
    Task<DocumentResult> BuildAsync(CarrierRef site);
    Task OpenAsync(CarrierRef site);
}
