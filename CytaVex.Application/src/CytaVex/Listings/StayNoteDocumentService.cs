/*
 * Builds a stay note for a booking that is not cancelled. The nights are priced again from the
 * listing's rate seasons, with its day price as the fallback, and the booking's stored figures are
 * laid beside that quote. The result is rendered with the "stay-note" template in French.
 * OpenAsync builds the note and passes it to the output. A missing booking or listing, or a
 * cancelled booking, throws AppException.
 */
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings;

/// <summary>
/// Builds the stay note from the booking row the stay is kept on. The nightly
/// breakdown is quoted again here from the listing's current seasons rather
/// than read from a snapshot.
/// </summary>
public class StayNoteDocumentService : CytaVex.AppServiceBase, IStayNoteDocumentService
{
    private readonly CytaVex.Domain.IRepository<ListingBooking, System.Guid> _bookings;
    private readonly CytaVex.Domain.IRepository<Listing, System.Guid> _listings;
    private readonly CytaVex.Domain.IRepository<ListingRateSeason, System.Guid> _seasons;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public StayNoteDocumentService(
        CytaVex.Domain.IRepository<ListingBooking, System.Guid> bookings,
        CytaVex.Domain.IRepository<Listing, System.Guid> listings,
        CytaVex.Domain.IRepository<ListingRateSeason, System.Guid> seasons,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        CytaVex.Domain.ICurrentUser currentUser,
        CytaVex.Domain.ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _bookings = bookings;
        _listings = listings;
        _seasons = seasons;
        _renderer = renderer;
        _output = output;
    }

    public async System.Threading.Tasks.Task OpenAsync(System.Guid bookingId)
        => await _output.OpenAsync(await BuildAsync(bookingId));

    public async System.Threading.Tasks.Task<DocumentResult> BuildAsync(System.Guid bookingId)
    {
        var booking = await _bookings.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(b => b.Id == bookingId)
            ?? throw new CytaVex.Domain.AppException("BookingNotFound");

        // The cancelled check runs before any listing or season query, so no note is ever produced
        // for a cancelled stay.
        if (booking.Status == ListingBookingStatus.Cancelled)
            throw new CytaVex.Domain.AppException("BookingCancelledNoNote");

        var listing = await _listings.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == booking.ListingId)
            ?? throw new CytaVex.Domain.AppException("BookingListingRequired");

        // All seasons of the listing are passed to Quote. A listing without a day price uses 0 as
        // the base rate.
        var seasons = await _seasons.GetAll()
            .AsNoTracking()
            .Where(season => season.ListingId == listing.Id)
            .ToListAsync();
        // The summed quoted rates are compared below with the stored booking total.
        var nights = ListingRatePlan.Quote(booking.CheckIn, booking.CheckOut, seasons, listing.RentByDayPrice ?? 0);
        var nightly = nights.Sum(night => night.Rate);

        // When the stored total differs from the quote, the gap appears as an adjustment: a quote
        // of 300 and a total of 270 give Amount(-30), and equal values give null. TotalKey uses
        // the one-night wording whenever Nights is 1 or less. DepositExpected shows only when a
        // deposit is set and nothing has been paid. IssuedOn is today's date, so a reprint carries
        // the day it was printed.
        var data = new StayNote
        {
            Number = booking.Number,
            CheckIn = FrenchTypography.LongDate(booking.CheckIn),
            CheckOut = FrenchTypography.LongDate(booking.CheckOut),
            GuestName = booking.ClientName,
            ListingName = listing.Name,

            Nights = nights.Select(night => new StayNight(
                    FrenchTypography.ShortDate(night.Night),
                    string.IsNullOrEmpty(night.SeasonName) ? null! : night.SeasonName,
                    Amount(night.Rate)))
                .ToList(),

            NegotiatedAdjustment = nightly != booking.Total ? Amount(booking.Total - nightly) : null!,

            TotalKey = booking.Nights > 1 ? "stay_total_nights" : "stay_total_one_night",
            NightCount = booking.Nights,
            Total = Amount(booking.Total),

            AlreadyPaid = booking.PaidAmount > 0 ? Amount(booking.PaidAmount) : null!,
            Remaining = Amount(booking.Remaining),

            DepositExpected = booking.DepositAmount > 0 && booking.PaidAmount <= 0
                ? Amount(booking.DepositAmount)
                : null!,

            IssuedOn = FrenchTypography.LongDate(System.DateTime.Today),
        };

        return await _renderer.RenderAsync("stay-note", data, CytaVex.Enums.Language.Fr, "note-de-sejour-" + booking.Number);
    }

    /// <summary>
    /// Every amount uses the company's current currency format with French culture.
    /// </summary>
    private static string Amount(decimal value)
        => CytaVex.Company.CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
