
/*
 * Contract for the nightly-stay dashboard over a date range, optionally for one listing.
 */
namespace CytaVex.Listings.Analytics;

public interface INightlyPerformanceService : IApplicationService
{
    Task<NightlyDashboardDto> GetAsync(DateTime from, DateTime to, Guid? listingId = null);
}
