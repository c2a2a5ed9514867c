/*
 * Manages short-term rental bookings: filtered and paged lists, saving a stay with validation and
 * pricing, forward status moves, payments, cancellation with a money split, and removal of
 * options. SaveAsync loads the listing and its rate seasons, validates the input, checks for date
 * overlap through IsFreeAsync, then loads or creates the booking, copies the client's name, prices
 * the stay and commits. Every write loads the booking, changes it in memory and persists only at
 * _unitOfWork.SaveChangesAsync, so a throw before that point leaves nothing written. Map flattens
 * an entity into the DTO returned by every method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using CytaVex.Lists;

namespace CytaVex.Listings;

/// <summary>See <see cref="IListingBookingAppService"/>.</summary>
public class ListingBookingAppService : CytaVex.AppServiceBase, IListingBookingAppService
{
    /// <summary>
    /// Entities that get changed are loaded with FirstOrDefaultAsync and written by
    /// _unitOfWork.SaveChangesAsync; queries that go through GetAll add AsNoTracking and are only
    /// read and mapped.
    /// </summary>
    private readonly IRepository<ListingBooking, Guid> _bookings;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<ListingRateSeason, Guid> _seasons;
    /// <summary>
    /// Only new bookings draw a number, from the "RESA" sequence.
    /// </summary>
    private readonly INumberSequenceService _numbers;
    /// <summary>
    /// Used only by SettleAsync, to post the cash movement behind a payment.
    /// </summary>
    private readonly ICashierAppService _cashiers;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Sort keys for the bookings grid, by period unless another column is asked for.
    /// </summary>
    private static readonly SortKeyMap<ListingBooking> Order = SortKeyMap<ListingBooking>
        .KeyedBy("Period", b => b.Id)
        .DescendingByDefault()
        .Add("Period", b => b.CheckIn)
        .Add("Number", b => b.Number)
        .Add("Property", b => b.Listing.Name)
        .Add("Client", b => b.ClientName)
        .Add("Status", b => b.Status)
        .Add("Rate", b => b.NightlyRate)
        .Add("Total", b => b.Total);

    public ListingBookingAppService(
        IRepository<ListingBooking, Guid> bookings,
        IRepository<Listing, Guid> listings,
        IRepository<Client, Guid> clients,
        IRepository<ListingRateSeason, Guid> seasons,
        INumberSequenceService numbers,
        ICashierAppService cashiers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        // currentCompany goes to the base class; its CompanyId stamps every new booking.
        _bookings = bookings;
        _listings = listings;
        _clients = clients;
        _seasons = seasons;
        _numbers = numbers;
        _cashiers = cashiers;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Map gets no listing here, so ListingName comes from the Include in Filtered.
    /// </summary>
    public async Task<List<ListingBookingDto>> GetAllAsync(
        Guid? listingId = null, ListingBookingStatus? status = null, DateTime? from = null, DateTime? to = null)
    {
        // Unpaged list, newest stay first.
        var rows = await Filtered(listingId, status, from, to)
            .OrderByDescending(b => b.CheckIn)
            .ToListAsync();
        return rows.Select(b => Map(b)).ToList();
    }

    public async Task<PagedResultDto<ListingBookingDto>> GetPagedAsync(PagedBookingsRequestDto input)
    {
        // The count runs on the filtered query before ordering and paging, so total covers all
        // pages: with 45 matches, SkipCount 20 and MaxResultCount 20, rows 21–40 come back with
        // total 45.
        var filtered = Filtered(input.ListingId, input.Status, input.From, input.To);
        var total = await filtered.CountAsync();
        // Ordering is applied before Skip and Take so that each page is cut from one consistent
        // order.
        var rows = await Order.Apply(filtered, input)
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .ToListAsync();
        return new PagedResultDto<ListingBookingDto>(total, rows.Select(b => Map(b)).ToList());
    }

    /// <summary>The filtered bookings shared by the unpaged and the paged list.</summary>
    private IQueryable<ListingBooking> Filtered(
        Guid? listingId, ListingBookingStatus? status, DateTime? from, DateTime? to)
    {
        // Listing is included so Map can fill ListingName without a second query.
        IQueryable<ListingBooking> i = _bookings.GetAll().AsNoTracking().Include(b => b.Listing);
        if (listingId is { } listing)
        {
            i = i.Where(b => b.ListingId == listing);
        }

        if (status is { } wanted)
        {
            i = i.Where(b => b.Status == wanted);
        }

        // from and to keep stays that overlap the window, not only those inside it: for a window
        // from the 10th to the 15th, a stay from the 8th to the 11th is kept because it checks out
        // after the 10th, while one from the 5th to the 10th is dropped because it checks out on
        // the 10th itself.
        if (from is { } start)
        {
            i = i.Where(b => b.CheckOut > start);
        }

        if (to is { } end)
        {
            i = i.Where(b => b.CheckIn < end);
        }

        return i;
    }

    public async Task<ListingBookingDto> GetAsync(Guid id)
    {
        var booking = await _bookings.GetAll().AsNoTracking().Include(b => b.Listing)
            .FirstOrDefaultAsync(b => b.Id == id);
        // An unknown id yields null rather than an exception.
        return booking is null ? null : Map(booking);
    }

    public async Task<ListingBookingDto> SaveAsync(SaveListingBookingDto input)
    {
        // The property must exist and be rented out short term — otherwise its dates and
        // prices mean nothing to price the stay with.
        var listing = await _listings.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == input.ListingId)
            ?? throw new AppException("BookingListingRequired");

        // Only short-term listings can be booked; any other kind is refused before anything is
        // read or written.
        if (listing.Kind != ListingKindType.ShortTerm)
        {
            throw new AppException("BookingListingNotShortTerm");
        }

        // Seasons are read once and feed both the minimum-night check in Validate and the price
        // below.
        var seasons = await _seasons.GetAll().AsNoTracking()
            .Where(season => season.ListingId == listing.Id)
            .ToListAsync();

        Validate(input, listing, seasons);

        // An option blocks the dates as well, until it is cancelled; checked before anything is added.
        await EnsureFreeAsync(input.ListingId, input.CheckIn, input.CheckOut, input.Id ?? Guid.Empty);

        ListingBooking booking;
        if (input.Id is { } id)
        {
            booking = await _bookings.FirstOrDefaultAsync(b => b.Id == id)
                ?? throw new AppException("BookingNotFound");
            ConcurrencyArming.ArmFor(_bookings, booking, input);
            // Cancelled and checked-out stays are closed to edits; Pending, Option, Confirmed and
            // CheckedIn stays can still be changed.
            if (booking.Status is ListingBookingStatus.Cancelled or ListingBookingStatus.CheckedOut)
            {
                throw new AppException("BookingClosed");
            }
        }
        else
        {
            booking = new ListingBooking { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId };
            // The new booking is inserted before its fields are set; the assignments below still
            // reach the database because the commit happens only at the end.
            booking.Number = await _numbers.NextAsync("RESA");
            await _bookings.InsertAsync(booking);
        }

        // The person must be a contact record — a stay is invoiced to someone — but the booking
        // keeps a copy of the name, so a later surname change does not rewrite history.
        var client = await _clients.FirstOrDefaultAsync(c => c.Id == input.ClientId)
            ?? throw new AppException("BookingClientRequired");

        booking.ListingId = listing.Id;
        booking.ClientId = client.Id;
        // Trim removes the joining space when either part is empty, so a first name "Ana" with an
        // empty last name is stored as "Ana".
        booking.ClientName = (client.FirstName + " " + client.LastName).Trim();
        // Times are dropped so the stay is counted in whole days.
        booking.CheckIn = input.CheckIn.Date;
        booking.CheckOut = input.CheckOut.Date;

        // A null deposit leaves whatever amount the booking already holds.
        if (input.DepositAmount is { } dto)
        {
            booking.DepositAmount = dto;
        }

        if (input.NightlyRate is { } rate)
        {
            // A rate filled in by hand overrides the season schedule.
            booking.NightlyRate = rate;
            // For example, a hand-entered rate of 80 with Nights at 3 gives a Total of 240.
            booking.Total = rate * booking.Nights;
        }
        else
        {
            // The price is fixed now, from the season schedule.
            booking.Total = ListingRatePlan.Total(booking.CheckIn, booking.CheckOut, seasons, listing.RentByDayPrice ?? 0);
            // The nights guard avoids a division by zero. A schedule total of 250 over 3 nights
            // gives 83.333…, stored as 83.33; Total stays at 250, so rate times nights (249.99)
            // need not equal it. A listing with no RentByDayPrice passes 0 to the rate plan.
            booking.NightlyRate = booking.Nights > 0
                ? Math.Round(booking.Total / booking.Nights, 2, MidpointRounding.AwayFromZero)
                : 0;
        }

        await _unitOfWork.SaveChangesAsync();
        // The listing is passed in because booking.Listing was not included on this path.
        return Map(booking, listing);
    }

    /// <summary>
    /// Confirmation is allowed only from Pending or Option.
    /// </summary>
    public Task<ListingBookingDto> ConfirmAsync(Guid id)
        => MoveAsync(id, ListingBookingStatus.Confirmed, ListingBookingStatus.Pending, ListingBookingStatus.Option);

    /// <summary>
    /// Check-in may skip confirmation and start from Pending or Option.
    /// </summary>
    public Task<ListingBookingDto> CheckInAsync(Guid id)
        => MoveAsync(id, ListingBookingStatus.CheckedIn, ListingBookingStatus.Pending, ListingBookingStatus.Option, ListingBookingStatus.Confirmed);

    /// <summary>
    /// Only a stay that has checked in can check out.
    /// </summary>
    public Task<ListingBookingDto> CheckOutAsync(Guid id)
        => MoveAsync(id, ListingBookingStatus.CheckedOut, ListingBookingStatus.CheckedIn);

    public async Task<ListingBookingDto> SettleAsync(Guid id, decimal amount, CashierType method = CashierType.Bank, Guid? cashierId = null)
    {
        // The client's money is tied to a cash movement — one supplied by the caller, or posted here.
        if (amount <= 0)
        {
            throw new AppException("BookingPaymentMustBePositive");
        }

        var booking = await _bookings.FirstOrDefaultAsync(b => b.Id == id)
            ?? throw new AppException("BookingNotFound");
        // Only cancellation blocks a payment; a checked-out stay can still be settled.
        if (booking.Status == ListingBookingStatus.Cancelled)
        {
            throw new AppException("BookingAlreadyCancelled");
        }
        // With Remaining at 100, a payment of 120 is refused, while 100 is accepted and settles
        // it.
        if (amount > booking.Remaining)
        {
            throw new AppException("BookingOverpaid");
        }

        // A payment is a cashbook entry reconciled like any other, so it posts through the
        // cashier book instead of being booked by hand — unless a movement is already on file,
        // supplied by the caller.
        var entry = cashierId ?? (await _cashiers.CreateAsync(new CreateCashierDto
        {
            CashierType = method,
            Date = DateTime.Now.Date,
            Amount = amount,
            TransactionType = TransactionType.Credit,
            EntityType = CashierEntityType.Client,
            EntityId = booking.ClientId,
            PropertyType = CashierPropertyType.ShortTerm,
            PropertyId = booking.ListingId,
            Comment = booking.Number + " — " + booking.ClientName,
        })).Id;

        // PaidAmount accumulates, while CashierId holds only the latest movement, replacing any
        // earlier one.
        booking.PaidAmount += amount;
        booking.LastPaymentAt = DateTime.Now;
        booking.CashierId = entry;

        await _unitOfWork.SaveChangesAsync();
        return Map(booking);
    }

    public async Task<ListingBookingDto> CancelAsync(Guid id, string reason, decimal? retained = null, decimal? refunded = null)
    {
        // What was already handed over is split there and then — kept (uncollectible deposit) or
        // given back. Left out, it all comes back: the only safe default.
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("BookingCancelReasonRequired");
        }

        var booking = await _bookings.FirstOrDefaultAsync(b => b.Id == id)
            ?? throw new AppException("BookingNotFound");
        if (booking.Status == ListingBookingStatus.Cancelled)
        {
            throw new AppException("BookingAlreadyCancelled");
        }
        if (booking.Status == ListingBookingStatus.CheckedOut)
        {
            throw new AppException("BookingClosed");
        }

        // With 300 paid and only retained 50 given, 250 is refunded; with neither given, all 300
        // is refunded. A split whose sum falls below PaidAmount is accepted.
        var kept = retained ?? 0;
        var given = refunded ?? (booking.PaidAmount - kept);
        // This also catches the derived refund going negative: with 100 paid and retained 150, the
        // refund works out to −50 and the cancel is refused.
        if (kept < 0 || given < 0)
        {
            throw new AppException("BookingRefundNegative");
        }
        // For example, with 300 paid, retained 50 and refunded 300 sum to 350 and are refused.
        if (kept + given > booking.PaidAmount)
        {
            throw new AppException("BookingRefundTooLarge");
        }

        booking.RetainedAmount = kept;
        booking.RefundedAmount = given;
        booking.Status = ListingBookingStatus.Cancelled;
        booking.CancelledAt = DateTime.Now;
        booking.CancelReason = reason.Trim();
        await _unitOfWork.SaveChangesAsync();
        return Map(booking);
    }

    public async Task DeleteAsync(Guid id)
    {
        // Only an option can be removed; any other booking is cancelled, so its money story stays.
        var booking = await _bookings.FirstOrDefaultAsync(b => b.Id == id)
            ?? throw new AppException("BookingNotFound");
        // Every status except Option is refused here; those bookings go through CancelAsync
        // instead.
        if (booking.Status != ListingBookingStatus.Option)
        {
            throw new AppException("BookingNotAnOption");
        }

        await _bookings.DeleteAsync(booking);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Whether <paramref name="listingId"/> is free for <paramref name="checkIn"/> →
    /// <paramref name="checkOut"/>, restricted to bookings that still take a place — cancelled
    /// stays are dates given back. An active option counts: it holds the dates.
    /// </summary>
    public async Task<bool> IsFreeAsync(Guid listingId, DateTime checkIn, DateTime checkOut, Guid? ignoring = null)
    {
        // Only the dates of the listing's bookings that are not cancelled are fetched; the overlap
        // test then runs in memory against each of them.
        var blocking = await _bookings.GetAll().AsNoTracking()
            .Where(b => b.ListingId == listingId
                        && b.Status != ListingBookingStatus.Cancelled
                        && (ignoring == null || b.Id != ignoring))
            .Select(b => new { b.CheckIn, b.CheckOut })
            .ToListAsync();

        return !blocking.Any(other => ListingBooking.Overlaps(checkIn, checkOut, other.CheckIn, other.CheckOut));
    }

    /// <summary>
    /// Pure input checks with no database access, run after the listing and seasons are loaded and
    /// before any booking is touched.
    /// </summary>
    private static void Validate(SaveListingBookingDto input, Listing listing, List<ListingRateSeason> seasons)
    {
        if (input.ClientId == Guid.Empty)
        {
            throw new AppException("BookingClientRequired");
        }
        // At least one night is required, so check-in and check-out on the same date are refused.
        if (input.CheckOut.Date <= input.CheckIn.Date)
        {
            throw new AppException("BookingNoNights");
        }

        // The rental period bounds the stay — a property may only be let within those dates.
        if (listing.RentFromDate is { } from && input.CheckIn.Date < from.Date)
        {
            throw new AppException("BookingOutsideWindow");
        }
        if (listing.RentToDate is { } until && input.CheckOut.Date > until.Date)
        {
            throw new AppException("BookingOutsideWindow");
        }

        // The minimum is looked up from the check-in date alone, and null means no minimum
        // applies; with a minimum of 3, a stay from the 10th to the 12th (2 nights) is refused.
        if (ListingRatePlan.MinimumNightsFor(input.CheckIn, seasons) is { } minimum
            && (input.CheckOut.Date - input.CheckIn.Date).TotalDays < minimum)
        {
            throw new AppException("BookingBelowMinimumNights");
        }
    }

    /// <summary>Refuses the save when the dates collide with a live booking.</summary>
    private async Task EnsureFreeAsync(Guid listingId, DateTime checkIn, DateTime checkOut, Guid self)
    {
        if (!await IsFreeAsync(listingId, checkIn, checkOut, self))
        {
            throw new AppException("BookingOverlaps");
        }
    }

    /// <summary>Walks a stay one state forward, refusing it from any other state.</summary>
    private async Task<ListingBookingDto> MoveAsync(Guid id, ListingBookingStatus target, params ListingBookingStatus[] from)
    {
        var booking = await _bookings.FirstOrDefaultAsync(b => b.Id == id)
            ?? throw new AppException("BookingNotFound");
        // Any status not listed is refused, the target itself included, so confirming an already
        // confirmed booking throws BookingWrongStatus.
        if (!from.Contains(booking.Status))
        {
            throw new AppException("BookingWrongStatus");
        }

        booking.Status = target;
        await _unitOfWork.SaveChangesAsync();
        return Map(booking);
    }

    /// <summary>
    /// ListingName prefers the listing passed in, then the loaded navigation, and falls back to an
    /// empty string when neither is available.
    /// </summary>
    private static ListingBookingDto Map(ListingBooking booking, Listing listing = null) => new()
    {
        Id = booking.Id,
        RowVersion = booking.RowVersion,
        Number = booking.Number,
        ListingId = booking.ListingId,
        ListingName = listing?.Name ?? booking.Listing?.Name ?? string.Empty,
        ClientId = booking.ClientId,
        ClientName = booking.ClientName,
        CheckIn = booking.CheckIn,
        CheckOut = booking.CheckOut,
        Nights = booking.Nights,
        NightlyRate = booking.NightlyRate,
        Total = booking.Total,
        Status = booking.Status,
        CancelReason = booking.CancelReason,
        DepositAmount = booking.DepositAmount,
        PaidAmount = booking.PaidAmount,
        Remaining = booking.Remaining,
        RetainedAmount = booking.RetainedAmount,
        RefundedAmount = booking.RefundedAmount,
    };
}
