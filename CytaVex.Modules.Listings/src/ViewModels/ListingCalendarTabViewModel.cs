/*
 * Builds a six-week calendar of one listing's bookings, lets the user page through months and
 * opens a clicked night in the booking editor. Each build fetches the bookings for the visible
 * window and drops cancelled ones. It then turns every day into a CalendarNight that carries its
 * availability state, the guest name on check-in days, the booking id and a brush key. Paging and
 * closing the editor both trigger a rebuild, so Month must be updated before BuildAsync runs. The
 * file also holds a status option record and a row wrapper that derives display text and action
 * flags from a charge settlement DTO.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using Application = CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider;

namespace CytaVex.Modules.Listings.ViewModels;

public class ListingCalendarTabViewModel : LazyLoadedViewModelBase
{
    private readonly IListingBookingAppService _bookings;
    private readonly ListingDto _listing;
    /// <summary>
    /// This always holds the first day of a month, and paging moves it with AddMonths, so the day
    /// stays 1.
    /// </summary>
    private DateTime _month = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    public ListingCalendarTabViewModel(IListingBookingAppService bookings, ListingDto listing)
    {
        _bookings = bookings;
        _listing = listing;
        PreviousMonthCommand = ReactiveCommand.CreateFromTask(() => MoveAsync(-1));
        NextMonthCommand = ReactiveCommand.CreateFromTask(() => MoveAsync(1));
        OpenNightCommand = ReactiveCommand.CreateFromTask<CalendarNight>(OpenAsync);
        BeginLoading();
    }
    public DateTime Month { get => _month; set => this.RaiseAndSetIfChanged(ref _month, value); }
    public string MonthText => FrenchTypography.LongMonth(Month, LanguageLocalizer.Instance.Culture);
    public List<string> WeekdayHeaders { get; } = BuildWeekdayHeaders();
    [Reactive] public List<CalendarNight> Nights { get; set; } = [];
    public ReactiveCommand<Unit, Unit> PreviousMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> NextMonthCommand { get; }
    public ReactiveCommand<CalendarNight, Unit> OpenNightCommand { get; }

    protected override async Task OnLoadAsync()
    {
        await BuildAsync();
        Loaded();
    }

    private async Task MoveAsync(int months)
    {
        Month = Month.AddMonths(months);
        await BuildAsync();
    }

    private async Task BuildAsync()
    {
        var first = new DateTime(Month.Year, Month.Month, 1);
        // Lundi de la premiere semaine affichée (DayOfWeek : dimanche = 0 donc lundi = 1).
        var start = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));
        // 42 days is six full weeks, which fits any month: a 31-day month starting on a Sunday
        // needs 6 leading days plus 31, so 37 cells.
        var end = start.AddDays(42);
        // Cancelled bookings are filtered out here, so they are never matched to a night and their
        // days show as Available.
        var bookings = (await _bookings.GetAllAsync(_listing.Id, from: start, to: end))
            .Where(booking => booking.Status != ListingBookingStatus.Cancelled)
            .ToList();
        var nights = new List<CalendarNight>(42);
        for (var index = 0; index < 42; index++)
        {
            var date = start.AddDays(index);
            // If several bookings cover the same night, the first one returned by the service
            // wins.
            var booking = bookings.FirstOrDefault(item => ListingBooking.CoversNight(item.CheckIn, item.CheckOut, date));
            var state = Availability(date, booking is not null);
            // The client name appears only on the check-in day, so a multi-night stay is labelled
            // once. The second argument flags days that belong to the displayed month.
            nights.Add(new(date.Date, date.Month == Month.Month && date.Year == Month.Year, state, booking?.CheckIn.Date == date ? booking.ClientName : string.Empty, booking?.Id, BrushFor(state, booking?.Status)));
        }
        Nights = nights;
        // MonthText is computed from Month and raises no notification of its own, so it is raised
        // here after every rebuild.
        this.RaisePropertyChanged(nameof(MonthText));
    }

    private NightlyAvailabilityState Availability(DateTime date, bool taken)
    {
        // && binds tighter than ||, so a night is Closed when it falls before the rent-from date
        // or on or after the rent-to date, which makes the end exclusive. A missing bound leaves
        // that side open.
        if (_listing.RentFromDate is { } from && date.Date < from.Date || _listing.RentToDate is { } to && date.Date >= to.Date)
        {
            return NightlyAvailabilityState.Closed;
        }
        return taken ? NightlyAvailabilityState.Booked : NightlyAvailabilityState.Available;
    }

    private static string BrushFor(NightlyAvailabilityState state, ListingBookingStatus? status)
    {
        // Closed takes priority over any booking. Booked nights get a soft chip colour by status,
        // and an unlisted or null status falls back to gray.
        return state switch
        {
            NightlyAvailabilityState.Closed => "GrayBackgroundBrush",
            NightlyAvailabilityState.Booked => Apps.MVVM.Services.Theming.ChipPalette.Soft(status switch { ListingBookingStatus.Pending => "GoldBrush", ListingBookingStatus.Confirmed => "BlueBrush", ListingBookingStatus.CheckedIn => "GreenBrush", _ => "GrayBrush" }),
            _ => "AppCardBrush",
        };
    }

    private async Task OpenAsync(CalendarNight night)
    {
        // Nights that are null or not marketed are ignored, so clicking them does nothing.
        if (night is null || !night.IsMarketed)
        {
            return;
        }
        // A night with a booking opens that booking for editing. A free night opens a new booking
        // prefilled with the listing id and the clicked date.
        if (night.BookingId is { } bookingId)
        {
            var booking = await _bookings.GetAsync(bookingId);
            // If the booking can no longer be fetched, no editor opens and the calendar is not
            // rebuilt.
            if (booking is null)
            {
                return;
            }
            await OpenEditorAsync(new(booking, null, null));
            // The calendar is rebuilt after the editor closes whatever happened in it, because the
            // editor's result is discarded.
            await BuildAsync();
            return;
        }
        await OpenEditorAsync(new(null, _listing.Id, night.Date));
        await BuildAsync();
    }

    private static async Task OpenEditorAsync(BookingEditorContext context)
    {
        var editor = (AddEditBookingViewModel)Application.CreateInstance(typeof(AddEditBookingViewModel), context);
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditBookingViewModel>(editor, false, false, true, true);
    }

    private static List<string> BuildWeekdayHeaders()
    {
        var culture = FrenchTypography.French;
        // The anchor date is a Monday, so offsets 0 to 6 give Monday through Sunday, matching the
        // Monday-first grid built in BuildAsync.
        var monday = new DateTime(2027, 1, 4);
        return Enumerable.Range(0, 7).Select(offset => culture.DateTimeFormat.GetAbbreviatedDayName(monday.AddDays(offset).DayOfWeek)).ToList();
    }
}

public sealed record BookingStatusOption(ListingBookingStatus? Value, string Label);

public sealed class ChargeSettlementRow(ChargeSettlementDto dto) : ReactiveObject
{
    [Reactive] public ChargeSettlementDto Dto { get; set; } = dto;

    public string TenantName => Dto.TenantName;
    public string LeaseNumber => Dto.LeaseNumber;
    public string ShareText => $"{Dto.SharePercent:0.##} %";
    public string RealShareText => Money.Exact(Dto.RealShare);
    public string AdvanceText => Money.Exact(Dto.CollectedAdvance);
    /// <summary>
    /// The amount is shown without its sign; BalanceLabel and BalanceBrushKey tell a due balance
    /// from a credit, and zero counts as balanced.
    /// </summary>
    public string BalanceText => Money.Exact(Math.Abs(Dto.Balance));
    public string BalanceLabel => LanguageLocalizer.Instance[Dto.Balance == 0m ? "ChargeBalanced" : Dto.IsCredit ? "ChargeCredit" : "ChargeDue"];
    public string BalanceBrushKey => Dto.Balance == 0m ? "GrayBrush" : Dto.IsCredit ? "GoldBrush" : "GreenBrush";
    public bool IsSettled => Dto.Id != Guid.Empty;
    public bool CanSettle => !IsSettled;
    public bool IsPending => IsSettled && Dto.Outcome == ChargeSettlementOutcome.Pending;
    /// <summary>
    /// Collecting is offered only for a pending settlement with a positive balance, and crediting
    /// only for a pending settlement flagged as a credit.
    /// </summary>
    public bool CanCollect => IsPending && Dto.Balance > 0m;
    public bool CanCredit => IsPending && Dto.IsCredit;
    public string OutcomeLabel => LanguageLocalizer.Instance["ChargeOutcome_" + Dto.Outcome];
    public bool HasOutcome => IsSettled && Dto.Outcome != ChargeSettlementOutcome.Pending;
}
