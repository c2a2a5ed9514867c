/*
 * Drives the bookings screen: filter choices and paging state are turned into a paged query
 * against the booking service, and the returned stays replace the grid's row collection. Every row
 * action (confirm, check-in, check-out, cancel, settle) goes through RunAsync, which reports a
 * localized success or error message and then reloads the current page. Cancel and settle are
 * two-step flows: a Begin command stores the target row in CancellingBooking or SettlingBooking,
 * and the Confirm command sends the request and clears it. Overlapping loads are resolved by a
 * version counter, so only the newest request's result reaches the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>The bookings stage: filters (status, property and date range) above a
/// sortable, paging grid of stays, with row actions.</summary>
public class BookingsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IListingBookingAppService _bookings;
    private readonly IListingAppService _listings;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// Incremented at the start of every LoadAsync; a response is applied only if no later load has
    /// started since.
    /// </summary>
    private int _loadVersion;

    /// <summary>The cross-module entity-kind keys this hub opens (registered by the module that owns
    /// each entity); free strings so this module needs no reference to the owning modules.</summary>
    private const string ClientEntityType = "client";
    private const string ListingEntityType = "listing";

    public BookingsViewModel(IListingBookingAppService bookings, IListingAppService listings, IEntityUi entityUi,
                             IScreen screen = null)
    {
        _bookings = bookings;
        _listings = listings;
        _entityUi = entityUi;
        // May be null when no screen is passed in.
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        OpenCommand = ReactiveCommand.CreateFromTask<BookingRow>(OpenAsync);
        // A null row gives a null id, which OpenEntityAsync treats as a no-op.
        OpenClientCommand = ReactiveCommand.CreateFromTask<BookingRow>(row => OpenEntityAsync(ClientEntityType, row?.Dto.ClientId));
        OpenListingCommand = ReactiveCommand.CreateFromTask<BookingRow>(row => OpenEntityAsync(ListingEntityType, row?.Dto.ListingId));
        ResetFiltersCommand = ReactiveCommand.CreateFromTask(ResetFiltersAsync);
        // Passing null asks the editor for a new stay rather than an edit.
        NewBookingCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        EditCommand = ReactiveCommand.CreateFromTask<BookingRow>(row => OpenEditorAsync(row.Dto));

        // These three run one fixed transition each, whatever the row's current status;
        // NextStepCommand below picks the transition from the status instead.
        ConfirmCommand = ReactiveCommand.CreateFromTask<BookingRow>(row => RunAsync(() => _bookings.ConfirmAsync(row.Id)));
        CheckInCommand = ReactiveCommand.CreateFromTask<BookingRow>(row => RunAsync(() => _bookings.CheckInAsync(row.Id)));
        CheckOutCommand = ReactiveCommand.CreateFromTask<BookingRow>(row => RunAsync(() => _bookings.CheckOutAsync(row.Id)));

        // Advances a stay one step along the booking pipeline (pending -> confirmed -> checked-in -> checked-out);
        // checked-out and cancelled stays are terminal.
        NextStepCommand = ReactiveCommand.CreateFromTask<BookingRow>(row => row.Dto.Status switch
        {
            ListingBookingStatus.Pending => RunAsync(() => _bookings.ConfirmAsync(row.Id)),
            ListingBookingStatus.Confirmed => RunAsync(() => _bookings.CheckInAsync(row.Id)),
            ListingBookingStatus.CheckedIn => RunAsync(() => _bookings.CheckOutAsync(row.Id)),
            _ => Task.CompletedTask,
        });

        // Clearing the reason makes CanConfirmCancel false until the user types a non-blank
        // reason.
        BeginCancelCommand = ReactiveCommand.Create<BookingRow>(row =>
        {
            CancellingBooking = row;
            CancelReason = string.Empty;
            RaiseState();
        });
        DismissCancelCommand = ReactiveCommand.Create(() => { CancellingBooking = null; RaiseState(); });
        ConfirmCancelCommand = ReactiveCommand.CreateFromTask(ConfirmCancelAsync);
        // Keeps CanConfirmCancel and CanConfirmSettle current while the user edits the reason or
        // the amount, since neither is raised on its own.
        this.WhenAnyValue(x => x.CancelReason, x => x.SettleAmount).Subscribe(_ => RaiseState());
        PrintNoteCommand = ReactiveCommand.CreateFromTask<BookingRow>(PrintNoteAsync);

        BeginSettleCommand = ReactiveCommand.Create<BookingRow>(row =>
        {
            SettlingBooking = row;
            // Prefilling with the full balance makes the usual "collect everything" case valid at
            // once. For example, remaining 120 gives amount 120, which passes CanConfirmSettle,
            // but a remaining balance of 0 leaves the dialog unconfirmable.
            SettleAmount = row.Dto.Remaining;
            RaiseState();
        });
        DismissSettleCommand = ReactiveCommand.Create(() => { SettlingBooking = null; RaiseState(); });
        ConfirmSettleCommand = ReactiveCommand.CreateFromTask(ConfirmSettleAsync);

        // WhenAnyValue emits the current values on subscription, so Skip(1) stops a filter-driven
        // load during construction. Each later change goes back to page 1, because the old page
        // index may not exist in the new result set.
        this.WhenAnyValue(x => x.StatusFilter, x => x.ListingFilter, x => x.FromFilter, x => x.ToFilter)
            .Skip(1)
            .Subscribe(criteria =>
            {
                CurrentPage = 1;
                this.RaisePropertyChanged(nameof(ActiveFilterCount));
                // Not awaited. A burst of filter changes starts several loads, and the version
                // check keeps only the last one's result.
                LoadAsync();
            });

        Columns = DeclareColumns();
        BeginLoading();
    }

    /// <summary>
    /// Returns the first five characters of a new GUID, so the value differs on every read.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);
    public IScreen HostScreen { get; }

    /// <summary>The stays on the current page.</summary>
    [Reactive] public ObservableCollection<BookingRow> Bookings { get; set; } = new();
    /// <summary>
    /// Computed, so it is only refreshed through RaiseState after Bookings is replaced.
    /// </summary>
    public bool HasBookings => Bookings.Count > 0;
    /// <summary>The empty state shows only when the page holds no stay.</summary>
    public bool HasAnyResult => HasBookings;

    // ---- filters ------------------------------------------------------------------------

    [Reactive] public ListingBookingStatus? StatusFilter { get; set; }
    /// <summary>
    /// A null status heads the list as the "All" option, followed by one entry per enum value. Its
    /// label is looked up under "BookingStatus_" plus the value name, for example
    /// "BookingStatus_Pending".
    /// </summary>
    public List<BookingStatusOption> StatusFilters { get; } = BuildStatusFilters();
    private static List<BookingStatusOption> BuildStatusFilters()
    {
        var loc = LanguageLocalizer.Instance;
        var items = new List<BookingStatusOption> { new(null, loc["All"]) };
        items.AddRange(Enum.GetValues<ListingBookingStatus>()
            .Select(status => new BookingStatusOption(status, loc["BookingStatus_" + status])));
        return items;
    }
    [Reactive] public ListingDto ListingFilter { get; set; }
    /// <summary>
    /// Filled once by LoadListingsAsync and bound to the property picker.
    /// </summary>
    [Reactive] public List<ListingDto> Listings { get; set; } = new();
    [Reactive] public DateTime? FromFilter { get; set; }
    [Reactive] public DateTime? ToFilter { get; set; }

    // ---- cancel flow --------------------------------------------------------------------

    [Reactive] public BookingRow CancellingBooking { get; set; }
    [Reactive] public string CancelReason { get; set; } = string.Empty;
    public bool IsCancelling => CancellingBooking is not null;
    public bool CanConfirmCancel => !string.IsNullOrWhiteSpace(CancelReason);

    // ---- settle (collect) flow ----------------------------------------------------------

    [Reactive] public BookingRow SettlingBooking { get; set; }
    /// <summary>The amount being collected now; starts at the stay's remaining balance.</summary>
    [Reactive] public decimal SettleAmount { get; set; }
    /// <summary>
    /// Lists every CashierType value, in enum order, for the settle dialog.
    /// </summary>
    public IEnumerable<CashierType> PaymentMethods { get; } = Enum.GetValues<CashierType>();
    [Reactive] public CashierType SettleMethod { get; set; }
    public bool IsSettling => SettlingBooking is not null;
    /// <summary>
    /// Allows any amount in the range (0, Remaining]. With 80 remaining, 80 and 0.01 pass, while 0
    /// and 80.01 fail.
    /// </summary>
    public bool CanConfirmSettle => SettlingBooking is not null
                                    && SettleAmount > 0 && SettleAmount <= SettlingBooking.Dto.Remaining;

    // ---- message + state ----------------------------------------------------------------

    [Reactive] public string Message { get; set; } = string.Empty;
    [Reactive] public bool IsMessageAnError { get; set; }
    public bool HasMessage => !string.IsNullOrEmpty(Message);
    /// <summary>
    /// These are resource key names that the view resolves to colours.
    /// </summary>
    public string MessageBrushKey => IsMessageAnError ? "RedBrush" : "GreenBrush";

    // ---- commands -----------------------------------------------------------------------

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<BookingRow, Unit> OpenCommand { get; }
    public ReactiveCommand<BookingRow, Unit> OpenClientCommand { get; }
    public ReactiveCommand<BookingRow, Unit> OpenListingCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> NewBookingCommand { get; }
    public ReactiveCommand<BookingRow, Unit> EditCommand { get; }
    public ReactiveCommand<BookingRow, Unit> ConfirmCommand { get; }
    public ReactiveCommand<BookingRow, Unit> CheckInCommand { get; }
    public ReactiveCommand<BookingRow, Unit> CheckOutCommand { get; }
    public ReactiveCommand<BookingRow, Unit> NextStepCommand { get; }
    public ReactiveCommand<BookingRow, Unit> BeginCancelCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissCancelCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCancelCommand { get; }
    public ReactiveCommand<BookingRow, Unit> PrintNoteCommand { get; }
    public ReactiveCommand<BookingRow, Unit> BeginSettleCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissSettleCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmSettleCommand { get; }

    // ---- list shape ---------------------------------------------------------------------

    private static ListColumnSet DeclareColumns() => new(
        key: "Bookings",
        defaultSortKey: "Period",
        defaultSortDescending: true,
        columns: new[]
        {
            new ColumnOption(nameof(BookingRow.Number), "Number", defaultVisible: true, pinned: true, canHide: true),
            new ColumnOption("Property", "Property", defaultVisible: true, canHide: true),
            new ColumnOption("Client", "Client", defaultVisible: true, canHide: true),
            new ColumnOption("Period", "Period", defaultVisible: true, canHide: true),
            new ColumnOption("Nights", "Nights", defaultVisible: true),
            new ColumnOption("Status", "Status", defaultVisible: true, canHide: true),
            new ColumnOption("Settlement", "Settlement", defaultVisible: true),
            new ColumnOption("Rate", "Rate", defaultVisible: true, canHide: true),
            new ColumnOption("Total", "Total", defaultVisible: true, canHide: true),
        });

    // ------------------------------------------------------------------ loading

    protected override Task LoadPageAsync() => LoadAsync();

    protected override async Task OnLoadAsync()
    {
        // The property list loads before the first bookings page, and its early return skips the
        // fetch on later calls once it is populated.
        await LoadListingsAsync();   // once - the "filter by property" picker
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        ClearLoadError();
        var version = ++_loadVersion;
        try
        {
            var page = await _bookings.GetPagedAsync(new PagedBookingsRequestDto
            {
                Status = StatusFilter,
                ListingId = ListingFilter?.Id,
                From = FromFilter,
                To = ToFilter,
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending ?? false,
            });
            // This is a stale result: a newer load started while this one was waiting, so the grid
            // is left for that one.
            if (version != _loadVersion) return;

            // Assigning a new collection, rather than mutating the old one, raises the Bookings
            // change notification for the grid.
            Bookings = new ObservableCollection<BookingRow>(page.Items.Select(dto => new BookingRow(dto)));
            UpdatePagingTotals(page.TotalCount, Bookings.Count);
            RaiseState();
        }
        catch (Exception ex)
        {
            // Logged before the version check, so even a superseded load's failure is recorded.
            AppLog.Error(ex, "Chargement des réservations");
            if (version != _loadVersion) return;
            Report(ex.Message, isError: true);
            // The exception message is used as a localization key for the load-error display.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>Every property, the source of the "filter by property" picker.</summary>
    private async Task LoadListingsAsync()
    {
        // An empty list after a failed fetch lets the next call try again.
        if (Listings.Count > 0) return;

        try
        {
            // Fetches at most 500 short-term properties, sorted by name for the picker.
            var page = await _listings.GetAllListingsWithNoIncludeAsync(new PagedListingsDto
            {
                MaxResultCount = 500,
                Kind = ListingKindType.ShortTerm,
            });
            Listings = page.Items.OrderBy(listing => listing.Name).ToList();
        }
        catch (Exception ex)
        {
            // On failure the picker stays empty; the bookings grid still loads.
            AppLog.Error(ex, "Chargement des biens pour le filtre des réservations");
        }
    }

    // ------------------------------------------------------------------ filtering

    private async Task ResetFiltersAsync()
    {
        // Each of these assignments that changes a value also fires the filter subscription, which
        // starts its own load. The awaited load below starts last, so its version wins and the
        // earlier responses are discarded.
        StatusFilter = null;
        ListingFilter = null;
        FromFilter = null;
        ToFilter = null;
        CurrentPage = 1;
        // Raised explicitly because ActiveFilterCount is not a reactive property here.
        this.RaisePropertyChanged(nameof(ActiveFilterCount));

        await LoadAsync();
    }

    // ------------------------------------------------------------------ opening the detail pane

    /// <summary>Opens another entity's detail pane through the shared registry, so the Listings module
    /// never references the opening module; a no-op when that module is not composed in.</summary>
    private async Task OpenEntityAsync(string entityType, Guid? id)
    {
        // Returns silently for a null id, an empty GUID, or an entity kind that no loaded module
        // has registered.
        if (id is not { } target || target == Guid.Empty || !_entityUi.CanOpen(entityType)) return;

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef(entityType, target));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture de {EntityType} {Id}", entityType, target);
            // The exception message serves as the localization key.
            Report(LanguageLocalizer.Instance[ex.Message], isError: true);
        }
    }

    private async Task OpenAsync(BookingRow row)
    {
        if (row is null) return;

        // The detail view model is built through the service provider with a context carrying the
        // stay id. The page reloads once the pane call returns, so changes made there show up in
        // the grid.
        var detail = (BookingDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(BookingDetailViewModel), new BookingDetailContext(row.Id));
        await SlidingContentService.Instance.OpenSlidingContentAsync<BookingDetailViewModel>(detail);
        await LoadAsync();
    }

    /// <summary>Opens a stay editor; <paramref name="edit"/> is null to create a fresh one.</summary>
    private async Task OpenEditorAsync(ListingBookingDto edit)
    {
        // A null dto in the context means create; otherwise the editor starts from the given stay.
        // The page reloads afterwards, as in OpenAsync.
        var editor = (AddEditBookingViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditBookingViewModel), new BookingEditorContext(edit));
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditBookingViewModel>(editor);
        await LoadAsync();
    }

    /// <summary>Prints the stay's note through the host's printing service.</summary>
    private async Task PrintNoteAsync(BookingRow row)
    {
        if (row is null) return;

        try
        {
            // A fresh service instance is requested for each print.
            await ApplicationServiceProvider.CreatePerCallService<IStayNoteDocumentService>().OpenAsync(row.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Note de séjour");
            Report(LanguageLocalizer.Instance[ex.Message], isError: true);
        }
    }

    private async Task ConfirmSettleAsync()
    {
        var row = SettlingBooking;
        // Re-checks the guard so a stale command invocation cannot send an out-of-range amount.
        if (row is null || !CanConfirmSettle) return;

        // RunAsync swallows failures, so the dialog is closed below whether or not the settle
        // succeeded; the error then shows through the message.
        await RunAsync(() => _bookings.SettleAsync(row.Id, SettleAmount, SettleMethod));
        SettlingBooking = null;
        RaiseState();
    }

    private async Task ConfirmCancelAsync()
    {
        var row = CancellingBooking;
        // Blocks a blank reason even if the command is invoked directly.
        if (row is null || !CanConfirmCancel) return;

        // As with settle, the dialog closes after RunAsync even when the cancel failed.
        await RunAsync(() => _bookings.CancelAsync(row.Id, CancelReason));
        CancellingBooking = null;
        RaiseState();
    }

    // ------------------------------------------------------------------ command plumbing

    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            // On success "Saved" is shown; on failure the exception message is looked up as a
            // localization key. Either way the page reloads afterwards, so the grid reflects the
            // server state.
            await action();
            Report(LanguageLocalizer.Instance["Saved"], isError: false);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Réservation");
            Report(LanguageLocalizer.Instance[ex.Message], isError: true);
        }
        await LoadAsync();
    }

    private void Report(string message, bool isError)
    {
        // Both values are set before the notifications, so the view reads a matching message and
        // colour.
        Message = message;
        IsMessageAnError = isError;

        // HasMessage and MessageBrushKey are computed off Message/IsMessageAnError, so they are raised here.
        this.RaisePropertyChanged(nameof(HasMessage));
        this.RaisePropertyChanged(nameof(MessageBrushKey));
    }

    /// <summary>
    /// Raises every computed flag together, because each one depends on reactive properties that do
    /// not notify for it.
    /// </summary>
    private void RaiseState()
    {
        this.RaisePropertyChanged(nameof(HasBookings));
        this.RaisePropertyChanged(nameof(HasAnyResult));
        this.RaisePropertyChanged(nameof(IsCancelling));
        this.RaisePropertyChanged(nameof(CanConfirmCancel));
        this.RaisePropertyChanged(nameof(IsSettling));
        this.RaisePropertyChanged(nameof(CanConfirmSettle));
    }
}
