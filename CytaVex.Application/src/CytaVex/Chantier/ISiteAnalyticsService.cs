using CytaVex.Ai;
using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// Rapport d'analyse de suivi d'un chantier.
/// </summary>
public interface ISiteAnalyticsService
{
    /// <summary>
    /// Builds the analytics report of a project.
    /// </summary>
    Task<SiteAnalyticsReportDto> GetReportAsync(CarrierRef project);
}
