/*
 * Shows one booking, fetched by the id from BookingDetailContext, as a detail page of
 * ready-to-bind texts, flags and commands. The constructor wires the commands and calls
 * BeginLoading. OnLoadAsync stores the fetched DTO in Booking, then RaiseRecord notifies the
 * derived properties, since they are computed from Booking and raise nothing themselves. Until the
 * load finishes Booking is null, so texts fall back to an empty string or a formatted zero and
 * flags to false. Editing reloads the record afterwards, and the open and print commands log
 * failures and show a localized error instead of throwing.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Listings;
using CytaVex.Modularity;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

public class BookingDetailViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly IListingBookingAppService _bookings;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// Set once at construction and used for the load, the entity reference and the stay note, so
    /// it is available even while Booking is null.
    /// </summary>
    private readonly Guid _id;

    private const string ClientEntityType = "client";
    private const string ListingEntityType = "listing";

    public BookingDetailViewModel(IListingBookingAppService bookings, IEntityUi entityUi, BookingDetailContext context)
    {
        _bookings = bookings;
        _entityUi = entityUi;
        _id = context.BookingId;

        // The id is read when the command runs, not when it is created, so a click before loading
        // passes null and OpenAsync returns without doing anything.
        OpenClientCommand = ReactiveCommand.CreateFromTask(() => OpenAsync(ClientEntityType, Booking?.ClientId));
        OpenListingCommand = ReactiveCommand.CreateFromTask(() => OpenAsync(ListingEntityType, Booking?.ListingId));
        EditCommand = ReactiveCommand.CreateFromTask(EditAsync);
        PrintNoteCommand = ReactiveCommand.CreateFromTask(PrintNoteAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<BookingDetailViewModel>());

        BeginLoading();
    }

    [Reactive] public ListingBookingDto? Booking { get; private set; }

    public EntityRef EntityRef => new("booking", _id);
    public string   EntityDisplayName => Booking?.Number ?? string.Empty;

    public string Title    => Booking is { } b ? b.Number : string.Empty;
    public string Subtitle => Booking?.ListingName ?? string.Empty;

    public string ClientName => Booking?.ClientName ?? string.Empty;
    public string ListingName => Booking?.ListingName ?? string.Empty;

    public string StatusLabel => Booking is { } b ? LanguageLocalizer.Instance["BookingStatus_" + b.Status] : string.Empty;

    /// <summary>
    /// A null Booking switches on null and lands on the default arm, as does CheckedOut: both give
    /// "GrayBrush", and the soft and strong chip keys below derive from it.
    /// </summary>
    public string StatusBrushKey => Booking?.Status switch
    {
        ListingBookingStatus.Pending    => "GoldBrush",
        ListingBookingStatus.Confirmed  => "BlueBrush",
        ListingBookingStatus.CheckedIn  => "GreenBrush",
        ListingBookingStatus.Cancelled  => "RedBrush",
        _                               => "GrayBrush",
    };

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    public string PeriodText => Booking is { } b
        ? $"{FrenchTypography.ShortDate(b.CheckIn)} → {FrenchTypography.ShortDate(b.CheckOut)}"
        : string.Empty;

    public string NightsText => Booking is { } b ? Plural.Format(b.Nights, "CountNightOne", "CountNightMany") : string.Empty;

    public string RateText => Booking is { } b
        ? $"{Money.Format(b.NightlyRate)} {LanguageLocalizer.Instance["PerNightShort"]}"
        : string.Empty;

    /// <summary>
    /// With no booking loaded these amounts show Money.Format(0) rather than an empty string.
    /// </summary>
    public string TotalText     => Money.Format(Booking?.Total         ?? 0);
    public string DepositText   => Money.Format(Booking?.DepositAmount ?? 0);
    public string PaidText      => Money.Format(Booking?.PaidAmount    ?? 0);
    public string RemainingText => Money.Format(Booking?.Remaining     ?? 0);

    /// <summary>
    /// An amount left on a cancelled booking is not shown as owed, e.g. Remaining 150 with status
    /// Cancelled gives false.
    /// </summary>
    public bool HasRemaining => Booking is { } b && b.Remaining > 0 && b.Status != ListingBookingStatus.Cancelled;

    public bool IsCancelled => Booking is { } b && b.Status == ListingBookingStatus.Cancelled;

    public bool HasCancelReason    => !string.IsNullOrWhiteSpace(Booking?.CancelReason);
    public string CancelReasonText => Booking?.CancelReason ?? string.Empty;

    /// <summary>
    /// Retained and refunded amounts are shown only for a cancelled booking that had received
    /// money; with PaidAmount 0 nothing was kept or returned.
    /// </summary>
    public bool HasRefundTrace => IsCancelled && Booking is { } b && b.PaidAmount > 0;

    public string RetainedText => Money.Format(Booking?.RetainedAmount ?? 0);
    public string RefundedText => Money.Format(Booking?.RefundedAmount ?? 0);

    /// <summary>
    /// A null Booking gives false, so EditAsync's check also blocks editing before the load
    /// completes.
    /// </summary>
    public bool CanEdit => Booking is { } b && b.Status is not (ListingBookingStatus.CheckedOut or ListingBookingStatus.Cancelled);

    public bool CanPrintNote => Booking is { } b && b.Status != ListingBookingStatus.Cancelled;

    public ReactiveCommand<Unit, Unit> OpenClientCommand  { get; }
    public ReactiveCommand<Unit, Unit> OpenListingCommand { get; }
    public ReactiveCommand<Unit, Unit> EditCommand         { get; }
    public ReactiveCommand<Unit, Unit> PrintNoteCommand    { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand        { get; }

    protected override async Task OnLoadAsync()
    {
        // Setting the [Reactive] Booking notifies only Booking itself; the computed properties
        // depend on RaiseRecord next.
        Booking = await _bookings.GetAsync(_id);
        RaiseRecord();
    }

    private async Task OpenAsync(string entityType, Guid? id)
    {
        // Both a missing id and Guid.Empty mean there is no linked entity to open.
        if (id is not { } target || target == Guid.Empty) return;
        // Returns silently when the entity UI reports that this kind of entity cannot be opened.
        if (!_entityUi.CanOpen(entityType)) return;
        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef(entityType, target));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture de {EntityType} {Id}", entityType, target);
            // The exception message is used as the localization key for the text shown, while the
            // log keeps the full exception.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task EditAsync()
    {
        if (Booking is not { } b || !CanEdit) return;
        // The editor receives the currently loaded DTO through BookingEditorContext; the cast
        // relies on CreateInstance building exactly the requested type.
        var vm = (AddEditBookingViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditBookingViewModel),
            new BookingEditorContext(Edit: b));
        // The reload below waits until this call completes.
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditBookingViewModel>(vm);
        // Rechargement : l'éditeur a pu modifier le séjour, les chiffres
        // calculés côté serveur sont donc obsolètes dans cette page.
        await InitializeAsync();
    }

    private async Task PrintNoteAsync()
    {
        if (Booking is null || !CanPrintNote) return;
        try
        {
            // A per-call service instance opens the stay note for this booking id; CanPrintNote
            // keeps this from running for cancelled bookings.
            await ApplicationServiceProvider.CreatePerCallService<IStayNoteDocumentService>().OpenAsync(_id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Note de séjour {BookingId}", _id);
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private void RaiseRecord()
    {
        // Names the computed properties the page binds; a new property that depends on Booking
        // needs its name here or the view keeps its pre-load value.
        var props = new[]
        {
            nameof(Title), nameof(Subtitle), nameof(ClientName), nameof(ListingName),
            nameof(StatusLabel), nameof(StatusBgKey), nameof(StatusFgKey),
            nameof(PeriodText), nameof(NightsText), nameof(RateText),
            nameof(TotalText), nameof(DepositText), nameof(PaidText), nameof(RemainingText),
            nameof(HasRemaining), nameof(IsCancelled),
            nameof(HasCancelReason), nameof(CancelReasonText),
            nameof(HasRefundTrace), nameof(RetainedText), nameof(RefundedText),
            nameof(CanEdit), nameof(CanPrintNote),
        };
        foreach (var p in props) this.RaisePropertyChanged(p);
    }
}
