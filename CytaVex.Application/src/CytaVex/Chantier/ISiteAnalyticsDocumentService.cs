/*
 * Takes an already-computed site analytics report and either builds its DocumentResult or opens
 * it.
 */
using CytaVex.Ai;
using CytaVex.Print.Documents;

namespace CytaVex.Chantier;

public interface ISiteAnalyticsDocumentService
{
    Task OpenAsync(SiteAnalyticsReportDto report);
    Task<DocumentResult> BuildAsync(SiteAnalyticsReportDto report);
}
