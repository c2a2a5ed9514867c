/*
 * Loads booking-kind listings, their stays overlapping the range and their rate seasons, then
 * passes plain inputs to NightlyPerformance.Compute, which builds the dashboard. All queries are
 * untracked, and the listing ids found first restrict the other two queries.
 */
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings.Analytics;

public class NightlyPerformanceService(
    IRepository<Listing, Guid> listings,
    IRepository<ListingBooking, Guid> bookings,
    IRepository<ListingRateSeason, Guid> seasons,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany) : AppServiceBase(currentUser, currentCompany), INightlyPerformanceService
{
    public async Task<NightlyDashboardDto> GetAsync(DateTime from, DateTime to, Guid? listingId = null)
    {
        var propsQ = listings.GetAll().AsNoTracking().Where(l => l.Kind == ListingKindType.Booking);
        if (listingId is { } id) propsQ = propsQ.Where(l => l.Id == id);
        var props = await propsQ.Select(l => new { l.Id, l.Name, l.City, l.RentFromDate, l.RentToDate }).ToListAsync();

        // With no listings, no further queries run, and an empty dashboard with midnight-truncated
        // dates is returned.
        if (props.Count == 0) return new NightlyDashboardDto { From = from.Date, To = to.Date };

        var ids = props.Select(l => l.Id).ToList();
        // Overlap test with an inclusive end day: for 1–31 Jan, a stay checking in 31 Jan passes
        // (before 1 Feb), and one checking out 1 Jan fails (not after 1 Jan).
        var stays = await bookings.GetAll().AsNoTracking()
            .Where(b => ids.Contains(b.ListingId) && b.CheckIn < to.Date.AddDays(1) && b.CheckOut > from.Date)
            .Select(b => new { b.ListingId, b.CheckIn, b.CheckOut, b.Total, b.Status })
            .ToListAsync();
        // Seasons are loaded regardless of the date range.
        var seasonRows = await seasons.GetAll().AsNoTracking()
            .Where(s => ids.Contains(s.ListingId))
            .Select(s => new { s.ListingId, s.Name, s.From, s.To })
            .ToListAsync();

        // Null names and cities become empty strings, status is reduced to a cancelled flag, and
        // from/to are passed untruncated.
        return NightlyPerformance.Compute(
            props.Select(l => new NightlyPropertyInput(l.Id, l.Name ?? string.Empty, l.City ?? string.Empty, l.RentFromDate, l.RentToDate)).ToList(),
            stays.Select(s => new NightlyStayInput(s.ListingId, s.CheckIn, s.CheckOut, s.Total, s.Status == ListingBookingStatus.Cancelled)).ToList(),
            seasonRows.Select(s => new NightlySeasonInput(s.ListingId, s.Name, s.From, s.To)).ToList(),
            from, to);
    }
}
