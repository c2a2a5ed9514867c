using System;
using System.Threading.Tasks;

namespace CytaVex.Listings.Analytics;

/// <summary>Tableau de bord de la location courte durée sur une période, éventuellement
/// restreint à un listing.</summary>
public interface INightlyPerformanceService
{
    /// <summary>
    /// With no listing id the dashboard covers every listing over the period.
    /// </summary>
    Task<NightlyDashboardDto> GetAsync(DateTime from, DateTime to, Guid? listingId = null);
}
