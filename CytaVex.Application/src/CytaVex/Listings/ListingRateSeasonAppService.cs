/*
 * Manages the seasonal nightly rates of a listing and prices stays from them. Reads use untracked
 * queries. SaveAsync validates the input and rejects a period that overlaps another season of the
 * same listing. It then either edits the tracked season or inserts a new one, and a single
 * SaveChangesAsync follows. QuoteAsync passes the listing's seasons and its RentByDayPrice to
 * ListingRatePlan.Quote and totals the nights it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using CytaVex.Domain;

namespace CytaVex.Listings
{
    /// <summary>Saisons tarifaires de la location courte durée — voir ListingRateSeason.</summary>
    public class ListingRateSeasonAppService : AppServiceBase, IListingRateSeasonAppService
    {
        private readonly IRepository<ListingRateSeason, Guid> _seasons;
        private readonly IRepository<Listing, Guid> _listings;
        private readonly IUnitOfWork _unitOfWork;

        public ListingRateSeasonAppService(IRepository<ListingRateSeason, Guid> seasons, IRepository<Listing, Guid> listings, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany)
            : base(currentUser, currentCompany)
        {
            _seasons = seasons;
            _listings = listings;
            _unitOfWork = unitOfWork;
        }

        public async Task<List<ListingRateSeasonDto>> GetAllAsync(Guid listingId)
        {
            // Seasons are sorted by From in the query, and Map runs in memory after ToListAsync.
            return (await _seasons.GetAll().AsNoTracking().Where(season => season.ListingId == listingId).OrderBy(season => season.From).ToListAsync()).Select(Map).ToList();
        }

        public async Task<ListingRateSeasonDto> SaveAsync(SaveListingRateSeasonDto input)
        {
            if (string.IsNullOrWhiteSpace(input.Name)) throw new AppException("SeasonNameRequired");
            // Only the dates are compared, so at least one night is required: a From and To on the
            // same day is rejected whatever their times.
            if (input.To.Date <= input.From.Date) throw new AppException("SeasonNoNights");
            if (input.NightlyRate <= 0) throw new AppException("SeasonRateRequired");
            if (input.MinimumNights is < 1) throw new AppException("SeasonMinimumNightsInvalid");
            // When editing, the season itself is excluded so it is not compared with its own
            // stored period; for a new season with an empty Id, every season of the listing is
            // checked.
            var otherSeasons = await _seasons.GetAll().AsNoTracking().Where(season => season.ListingId == input.ListingId && (input.Id == Guid.Empty || season.Id != input.Id)).ToListAsync();
            if (otherSeasons.Any(season => season.OverlapsWith(input.From, input.To))) throw new AppException("SeasonOverlaps");
            ListingRateSeason season;
            // A non-empty Id means an update, and a missing or empty Id creates a season.
            if (input.Id is Guid id && id != Guid.Empty)
            {
                var existing = await _seasons.FirstOrDefaultAsync(s => s.Id == id) ?? throw new AppException("SeasonNotFound");
                ConcurrencyArming.ArmFor(_seasons, existing, input);
                season = existing;
            }
            else
            {
                // The company comes from the current context rather than the input, and ListingId
                // is set only here, so an update never moves a season to another listing.
                season = new ListingRateSeason { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId, ListingId = input.ListingId };
                await _seasons.InsertAsync(season);
            }
            // Stored values are normalised: the name is trimmed and both bounds are cut to
            // midnight.
            season.Name = input.Name.Trim();
            season.From = input.From.Date;
            season.To = input.To.Date;
            season.NightlyRate = input.NightlyRate;
            season.MinimumNights = input.MinimumNights;
            // One save serves both branches; a new season's fields are assigned after InsertAsync
            // and are written by this call.
            await _unitOfWork.SaveChangesAsync();
            return Map(season);
        }

        public async Task DeleteAsync(Guid id)
        {
            var season = await _seasons.FirstOrDefaultAsync(s => s.Id == id) ?? throw new AppException("SeasonNotFound");
            await _seasons.DeleteAsync(season);
            await _unitOfWork.SaveChangesAsync();
        }

        public async Task<StayQuoteDto> QuoteAsync(Guid listingId, DateTime checkIn, DateTime checkOut)
        {
            var listing = await _listings.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == listingId) ?? throw new AppException("BookingListingRequired");
            var seasons = await _seasons.GetAll().AsNoTracking().Where(season => season.ListingId == listingId).ToListAsync();
            // A listing without RentByDayPrice passes 0 as the base rate to ListingRatePlan.Quote.
            var nights = ListingRatePlan.Quote(checkIn, checkOut, seasons, listing.RentByDayPrice ?? 0);
            // Totals come from the returned nights: three nights at 100, 100 and 120 give Nights 3
            // and Total 320.
            return new StayQuoteDto
            {
                Nights = nights.Count,
                Total = nights.Sum(night => night.Rate),
                Detail = nights.Select(night => new QuotedNightDto { Night = night.Night, Rate = night.Rate, SeasonName = night.SeasonName }).ToList(),
            };
        }

        private static ListingRateSeasonDto Map(ListingRateSeason season) => new()
        {
            Id = season.Id,
            RowVersion = season.RowVersion,
            ListingId = season.ListingId,
            Name = season.Name,
            From = season.From,
            To = season.To,
            NightlyRate = season.NightlyRate,
            MinimumNights = season.MinimumNights,
        };
    }
}
