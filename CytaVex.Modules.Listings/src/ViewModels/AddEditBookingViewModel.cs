using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Editor for a booking: create or update a stay — listing, client and dates — with an
/// availability check while the dates are being picked and validation on save.
/// </summary>
public class AddEditBookingViewModel : LazyLoadedViewModelBase
{
    private readonly IListingBookingAppService _bookings;
    private readonly IListingAppService _listings;
    private readonly IListingRateSeasonAppService _seasons;
    private readonly IClientAppService _clients;
    private readonly ListingBookingDto? _edit;
    private readonly Guid? _prefilledListingId;

    public AddEditBookingViewModel(
        IListingBookingAppService bookings,
        IListingAppService listings,
        IListingRateSeasonAppService seasons,
        IClientAppService clients,
        BookingEditorContext? context = null)
    {
        _bookings = bookings;
        _listings = listings;
        _seasons = seasons;
        _clients = clients;
        _edit = context?.Edit;
        _prefilledListingId = context?.PrefilledListingId;

        // When editing, the stored dates and rate take precedence over a prefilled check-in day; a
        // prefilled day alone gives a one-night stay.
        if (_edit is not null)
        {
            CheckIn = _edit.CheckIn;
            CheckOut = _edit.CheckOut;
            NightlyRate = _edit.NightlyRate;
        }
        else if (context?.PrefilledCheckIn is { } day)
        {
            CheckIn = day;
            CheckOut = day.AddDays(1);
        }

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CreateListingCommand = ReactiveCommand.CreateFromTask(CreateListingAsync);
        CancelCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<AddEditBookingViewModel>(null));

        // HasNoListing is computed, so it has to be raised by hand when loading finishes or the
        // list changes; the same holds for the values raised below.
        this.WhenAnyValue(x => x.IsLoaded, x => x.Listings)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(HasNoListing)));

        this.WhenAnyValue(x => x.SelectedListing)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(DefaultRateText));
                this.RaisePropertyChanged(nameof(HasDefaultRate));
            });

        // Any of listing, dates or rate changing re-prices the stay; the 250 ms throttle collapses
        // a burst of picker edits into one quote and one availability call, and the result is
        // applied on the UI thread because it sets bound properties.
        this.WhenAnyValue(x => x.SelectedListing, x => x.CheckIn, x => x.CheckOut, x => x.NightlyRate)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(change => _ = RefreshStayAsync());

        this.WhenAnyValue(x => x.CheckIn, x => x.CheckOut, x => x.NightlyRate, x => x.SelectedClient, x => x.SelectedListing)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(NightsText));
                this.RaisePropertyChanged(nameof(CanSave));
            });

        // Skip(1) drops the initial empty query that WhenAnyValue emits at once, so opening the
        // editor runs only the search made in OnLoadAsync, not a second debounced one.
        this.WhenAnyValue(x => x.ClientQuery)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(query => _ = SearchClientsAsync(query));

        BeginLoading();
    }

    public string EditorTitle =>
        LanguageLocalizer.Instance[_edit == null ? "BookingNew" : "BookingEdit"];

    [Reactive]
    public List<ListingDto> Listings { get; set; } = [];

    [Reactive]
    public ListingDto? SelectedListing { get; set; }

    public bool HasNoListing => IsLoaded && Listings.Count == 0;

    [Reactive]
    public List<GetClientDto> Clients { get; set; } = [];

    [Reactive]
    public GetClientDto? SelectedClient { get; set; }

    [Reactive]
    public DateTime? CheckIn { get; set; } = DateTime.Today;

    [Reactive]
    public DateTime? CheckOut { get; set; } = DateTime.Today.AddDays(1);

    [Reactive]
    public decimal? NightlyRate { get; set; }

    public bool HasNegotiatedRate => NightlyRate is > 0;

    public bool HasDefaultRate =>
        SelectedListing?.RentByDayPrice is > 0;

    public string DefaultRateText
    {
        get
        {
            var rate = SelectedListing?.RentByDayPrice;
            return rate is not > 0
                ? string.Empty
                : string.Format(
                    LanguageLocalizer.Instance["BookingDefaultRateFormat"],
                    Money.Format(rate.Value));
        }
    }

    /// <summary>
    /// Only calendar days count, so times of day are ignored: the 3rd to the 5th is 2 nights
    /// whatever the hours.
    /// </summary>
    public int Nights =>
        CheckIn is { } from && CheckOut is { } to && to.Date > from.Date
            ? (int)(to.Date - from.Date).TotalDays
            : 0;

    public string NightsText => Plural.Format(Nights, "CountNightOne", "CountNightMany");

    [Reactive]
    public string TotalText { get; set; } = string.Empty;

    [Reactive]
    public string RateBreakdownText { get; set; } = string.Empty;

    public bool HasRateBreakdown => !string.IsNullOrEmpty(RateBreakdownText);

    [Reactive]
    public bool? IsFree { get; set; }

    public string AvailabilityText =>
        IsFree switch
        {
            true => LanguageLocalizer.Instance["BookingDatesFree"],
            false => LanguageLocalizer.Instance["BookingDatesTaken"],
            _ => string.Empty
        };

    /// <summary>
    /// Any state other than free, including unknown, maps to the red brush; AvailabilityText is
    /// empty when unknown.
    /// </summary>
    public string AvailabilityBrushKey => IsFree == true ? "GreenBrush" : "RedBrush";

    [Reactive]
    public string EditorError { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrWhiteSpace(EditorError);

    public bool CanSave =>
        SelectedListing is not null && SelectedClient is not null && Nights > 0;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CreateListingCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>What is being typed in the client picker — drives a debounced <see cref="Clients"/> search.</summary>
    [Reactive]
    public string ClientQuery { get; set; } = string.Empty;

    protected override async Task OnLoadAsync()
    {
        // Clients load before the booked client is merged in, and listings before the
        // preselection, since both lookups read the loaded lists.
        await SearchClientsAsync(null);
        await LoadListingsAsync();

        if (_edit is not null)
        {
            // The booked client sits first, so the picker keeps it even when it isn't in the current
            // search results — whatever it turns out to be called now.
            var booked = await _clients.GetClientByIdAsync(_edit.ClientId);
            if (booked is not null)
            {
                // The booked client is put first and any duplicate from the search is removed, so
                // it appears once.
                Clients = [booked, .. Clients.Where(client => client.Id != booked.Id)];
                SelectedClient = booked;
            }

            // Left null when the listing is not among the loaded short-term listings, which keeps
            // CanSave false until one is picked.
            SelectedListing = Listings.FirstOrDefault(listing => listing.Id == _edit.ListingId);
        }
        else if (_prefilledListingId is { } prefilled)
        {
            SelectedListing = Listings.FirstOrDefault(listing => listing.Id == prefilled);
        }

        // Runs directly because selections made during loading go through the throttled
        // subscription only after a delay.
        await RefreshStayAsync();
        Loaded(true);
    }

    /// <summary>
    /// Loads the short-term listings, sorted by name — the kind that takes bookings.
    /// </summary>
    private async Task LoadListingsAsync()
    {
        // At most 500 short-term listings are loaded into the picker.
        var page = await _listings.GetAllListingsWithNoIncludeAsync(
            new PagedListingsDto { MaxResultCount = 500, Kind = ListingKindType.ShortTerm });
        Listings = page.Items.OrderBy(listing => listing.Name).ToList();
    }

    /// <summary>
    /// Opens the standard listing editor and, once saved, reloads the picker and selects the new
    /// listing — booked on the spot instead of after a trip to its own tab.
    /// </summary>
    private async Task CreateListingAsync()
    {
        var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditListingViewModel>(
            ApplicationServiceProvider.CreateInstance(typeof(AddEditListingViewModel), ListingKindType.ShortTerm),
            false,
            false,
            true,
            true);
        // A cancelled or unsaved listing editor leaves the picker and selection as they were.
        if (result?.ListingDto is not { } created)
        {
            return;
        }

        await LoadListingsAsync();
        // The list is reloaded before selecting, because the new listing is not in the old one.
        SelectedListing = Listings.FirstOrDefault(listing => listing.Id == created.Id);
    }

    /// <summary>
    /// Prices the chosen dates (the expected total and how it splits across seasons) and then checks
    /// availability. Runs once when the editor opens and again on every change of listing, dates or
    /// nightly rate; an incomplete selection just clears the quote.
    /// </summary>
    public async Task RefreshStayAsync()
    {
        var listing = SelectedListing;
        // Nights is 0 unless check-out falls on a later day than check-in, so same-day or reversed
        // dates clear the quote and skip both service calls.
        if (listing is null || CheckIn is not { } from || CheckOut is not { } to || Nights <= 0)
        {
            TotalText = string.Empty;
            RateBreakdownText = string.Empty;
            IsFree = null;
            RaiseStayChanged();
            return;
        }

        try
        {
            // An agreed rate above zero replaces the seasonal quote entirely: 3 nights at 80 gives
            // 240 and no breakdown. Zero or null falls back to the seasons.
            if (NightlyRate is { } negotiated && negotiated > 0)
            {
                TotalText = Money.Format(negotiated * Nights);
                RateBreakdownText = string.Empty;
            }
            else
            {
                var quote = await _seasons.QuoteAsync(listing.Id, from, to);
                TotalText = Money.Format(quote.Total);
                RateBreakdownText = Breakdown(quote);
            }

            // The booking being edited is passed so it is not counted against itself; a new
            // booking passes null.
            IsFree = await _bookings.IsFreeAsync(listing.Id, from, to, _edit?.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Devis ou disponibilité du séjour");
            TotalText = string.Empty;
            RateBreakdownText = string.Empty;
            IsFree = null;
        }

        RaiseStayChanged();
    }

    /// <summary>
    /// The split across seasons, one clause per rate and season. Empty when one rate covers every
    /// night: the headline already says it all.
    /// </summary>
    private static string Breakdown(StayQuoteDto quote)
    {
        // Nights are grouped by rate and season together, so the same season at two rates gives
        // two clauses. With one group the total already says everything.
        var stretches = quote.Detail
            .GroupBy(night => (night.Rate, night.SeasonName))
            .ToList();
        if (stretches.Count < 2)
        {
            return string.Empty;
        }

        return string.Join(
            " · ",
            stretches.Select(group =>
                string.Format(
                    LanguageLocalizer.Instance["BookingNightsAtFormat"],
                    Plural.Format(group.Count(), "CountNightOne", "CountNightMany"),
                    Money.Format(group.Key.Rate),
                    group.Key.SeasonName)));
    }

    private void RaiseStayChanged()
    {
        this.RaisePropertyChanged(nameof(HasRateBreakdown));
        this.RaisePropertyChanged("HasAvailability");
        this.RaisePropertyChanged(nameof(AvailabilityText));
        this.RaisePropertyChanged(nameof(AvailabilityBrushKey));
        this.RaisePropertyChanged(nameof(HasNegotiatedRate));
    }

    private async Task SaveAsync()
    {
        // Guards against the command running while the selection is incomplete, since the command
        // itself is not bound to CanSave.
        if (!CanSave)
        {
            return;
        }

        EditorError = string.Empty;
        try
        {
            await _bookings.SaveAsync(new SaveListingBookingDto
            {
                Id = _edit?.Id,
                RowVersion = _edit?.RowVersion,
                ListingId = SelectedListing!.Id,
                ClientId = SelectedClient!.Id,
                CheckIn = CheckIn!.Value,
                CheckOut = CheckOut!.Value,
                NightlyRate = NightlyRate is > 0 ? NightlyRate : null
            });

            SlidingContentService.Instance.CloseSlidingContent<AddEditBookingViewModel>(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            EditorError = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    private async Task SearchClientsAsync(string? query)
    {
        try
        {
            // The selected client is part of the result even when it no longer matches the
            // query, so editing a booking never silently drops its customer from the list.
            var results = await _clients.GetClientsBySearchAsync(query?.Trim() ?? string.Empty, 20);
            // Keeps the current selection in the list so the picker does not lose it when the new
            // results omit it.
            if (SelectedClient is { } chosen && results.TrueForAll(client => client.Id != chosen.Id))
            {
                results.Insert(0, chosen);
            }

            Clients = results;
        }
        catch (Exception ex)
        {
            // A failed search leaves the previous client list in place.
            AppLog.Warning("Client search unavailable: {Message}", ex.Message);
        }
    }
}
