/*
 * Drives the sliding overview panel of one quote, whose id comes from the injected context.
 * OnLoadAsync fetches the quote and its discount validations and creates the activity view once.
 * Every displayed property is computed from Quote, so Refresh raises change notifications for all
 * of them after each load. Actions go through RunAsync, which turns failures into an error message
 * and reloads on success, while LeadAsync picks between sending and accepting from the current
 * status.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Modularity;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;
using CytaVex.Sales;
using CytaVex.Validations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>
/// Overview of one quote (entity type <c>quote</c>): who and what, prices and dates, the
/// reminders logged on it and its discount validations, with the actions its status allows.
/// </summary>
public class QuoteOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly IQuoteAppService _quotes;
    private readonly IValidationService _validations;
    private readonly IEntityUi _entityUi;
    private readonly IApartmentAppService _apartments;
    private readonly IPremiseAppService _premises;
    private readonly IParkingAppService _parkings;
    private readonly QuoteOverviewContext _context;

    public QuoteOverviewViewModel(IQuoteAppService quotes, IValidationService validations, IEntityUi entityUi,
        IApartmentAppService apartments, IPremiseAppService premises, IParkingAppService parkings,
        QuoteOverviewContext context)
    {
        _quotes = quotes;
        _validations = validations;
        _entityUi = entityUi;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _context = context;

        TabStrip = new TabLayoutSet("QuoteSheet",
            new TabOption("Overview", "Overview", isActive: true),
            new TabOption("Reminders", "QuoteRemindersTab"),
            new TabOption("Validation", "QuoteValidationTab"));

        LeadCommand = ReactiveCommand.CreateFromTask(LeadAsync);
        // Refuse and duplicate both act on the context id and reload the quote once the call
        // succeeds.
        RefuseCommand = ReactiveCommand.CreateFromTask(() => RunAsync(() => _quotes.RefuseAsync(_context.QuoteId)));
        CancelQuoteCommand = ReactiveCommand.CreateFromTask(CancelAsync);
        DuplicateCommand = ReactiveCommand.CreateFromTask(() => RunAsync(() => _quotes.DuplicateAsync(_context.QuoteId)));
        // Opening the printed document leaves the quote unchanged, so this call skips the reload.
        PrintCommand = ReactiveCommand.CreateFromTask(() => RunAsync(() => _quotes.OpenDocumentAsync(_context.QuoteId), reload: false));
        OpenClientCommand = ReactiveCommand.CreateFromTask(OpenClientAsync);
        OpenPropertyCommand = ReactiveCommand.CreateFromTask(OpenPropertyAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<QuoteOverviewViewModel>(this));

        BeginLoading();
    }

    [Reactive] public QuoteDto? Quote { get; private set; }
    [Reactive] public object? ActivityVm { get; private set; }
    [Reactive] public ObservableCollection<QuoteValidationRow> Validations { get; private set; } = [];
    [Reactive] public string InfoMessage { get; set; } = string.Empty;

    public TabLayoutSet TabStrip { get; }

    /// <summary>
    /// Before the quote has loaded, the reference falls back to the context id, so the page still
    /// identifies its entity.
    /// </summary>
    public EntityRef EntityRef => new(QuoteUi.Quote, Quote?.Id ?? _context.QuoteId);
    public string EntityDisplayName => Quote?.Number ?? string.Empty;

    public bool HasQuote => Quote is not null;
    public bool HasValidations => Validations.Count > 0;
    /// <summary>
    /// A new QuoteRow is built on every read; the formatted texts and status colours come from it
    /// and are all empty while Quote is null.
    /// </summary>
    private QuoteRow? Row => Quote is { } q ? new QuoteRow(q) : null;

    public string Title => Row?.NumberText ?? string.Empty;
    public string Subtitle => Quote is { } q ? q.ClientName + " — " + q.PropertyLabel : string.Empty;
    public string StatusLabel => Row?.StatusLabel ?? string.Empty;
    public string StatusBgKey => Row?.AccentBgKey ?? string.Empty;
    public string StatusFgKey => Row?.AccentFgKey ?? string.Empty;

    public string ClientName => Quote?.ClientName ?? string.Empty;
    public string PropertyLabel => Quote?.PropertyLabel ?? string.Empty;
    public string SellerText => Quote?.SellerName ?? "—";
    public string ListPriceText => Quote is { } q ? Money.Exact(q.ListPrice) : string.Empty;
    public string ProposedPriceText => Quote is { } q ? Money.Exact(q.ProposedPrice) : string.Empty;
    public bool HasDiscount => Quote?.DiscountPercent > 0;
    public string DiscountText => Row?.DiscountText ?? string.Empty;
    public string ValidUntilText => Row?.ValidUntilText ?? string.Empty;
    public string SentAtText => ShortDate(Quote?.SentAt);
    public string DecidedAtText => ShortDate(Quote?.DecidedAt);
    public string ExpiryReason => Quote?.ExpiryReason ?? string.Empty;
    public bool HasExpiryReason => !string.IsNullOrEmpty(Quote?.ExpiryReason);
    public string Notes => Quote?.Notes ?? string.Empty;
    public bool HasNotes => !string.IsNullOrWhiteSpace(Quote?.Notes);

    /// <summary>A sent quote still runs until its validity date.</summary>
    public bool IsStillRunning => Quote?.Status == QuoteStatus.Sent;
    /// <summary>
    /// Whole calendar days from today to the validity date: valid until the 10th and read on the
    /// 6th gives 4. A past validity date gives a negative count.
    /// </summary>
    private int DaysLeft => Quote is { } q ? (q.ValidUntil.Date - DateTime.Today).Days : 0;
    /// <summary>
    /// The shown count is clamped at zero, so an overdue quote reads 0 days left.
    /// </summary>
    public string DaysLeftText => string.Format(LanguageLocalizer.Instance["QuoteDaysLeftFormat"], Math.Max(0, DaysLeft));
    /// <summary>
    /// Chip colour by urgency: 3 days or fewer is red, 4 to 7 is gold, more is blue. For example, 4
    /// days left gives gold, and an overdue quote gives red.
    /// </summary>
    private string DaysLeftBrushKey => DaysLeft <= 3 ? "RedBrush" : DaysLeft <= 7 ? "GoldBrush" : "BlueBrush";
    public string DaysLeftBgKey => ChipPalette.Soft(DaysLeftBrushKey);
    public string DaysLeftFgKey => ChipPalette.Strong(DaysLeftBrushKey);

    /// <summary>The primary action: send a draft, accept a sent quote.</summary>
    public bool HasLead => Quote?.Status is QuoteStatus.Draft or QuoteStatus.Sent;
    /// <summary>
    /// Draft gets the send label; any other status, including a sent quote, gets the accept label.
    /// </summary>
    public string LeadText => LanguageLocalizer.Instance[Quote?.Status == QuoteStatus.Draft ? "QuoteSend" : "QuoteAccept"];
    public bool CanRefuse => Quote?.Status == QuoteStatus.Sent;
    public bool CanCancel => Row?.CanCancel ?? false;

    /// <summary>Refused, expired, cancelled or converted: nothing moves it further.</summary>
    public bool IsDeadEnd => Quote is null || Quote.Status is QuoteStatus.Refused or QuoteStatus.Expired or QuoteStatus.Cancelled or QuoteStatus.Converted;
    /// <summary>
    /// A dead-end quote still shows the overflow menu when cancelling remains allowed for it.
    /// </summary>
    public bool HasOverflow => !IsDeadEnd || CanCancel;
    public bool ShowsPrintIcon => HasQuote;
    public bool ShowsPropertyIcon => HasQuote;

    public ReactiveCommand<Unit, Unit> LeadCommand { get; }
    public ReactiveCommand<Unit, Unit> RefuseCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelQuoteCommand { get; }
    public ReactiveCommand<Unit, Unit> DuplicateCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenClientCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenPropertyCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // The quote is read before the validations, and both use the context id rather than
        // Quote.Id.
        Quote = await _quotes.GetAsync(_context.QuoteId);
        Validations = new ObservableCollection<QuoteValidationRow>(
            (await _validations.GetForEntityAsync(ValidationActType.QuoteDiscount, _context.QuoteId)).Select(v => new QuoteValidationRow(v)));
        // The activity view model is created on the first load only and kept across reloads, so
        // its own state survives actions on the quote.
        ActivityVm ??= ApplicationServiceProvider.ResolveService<IPartyActivityHost>()
            .CreateSubjectActivityViewModel(ActivitySubjectType.Quote, _context.QuoteId);
        // Needed after every load, because none of the derived properties raise notifications on
        // their own.
        Refresh();
    }

    private void Refresh()
    {
        // Every computed property the view binds must appear in this list. One left out keeps
        // showing its value from before the last load.
        foreach (var name in new[]
                 {
                     nameof(HasQuote), nameof(HasValidations), nameof(Title), nameof(Subtitle), nameof(StatusLabel),
                     nameof(StatusBgKey), nameof(StatusFgKey), nameof(ClientName), nameof(PropertyLabel), nameof(SellerText),
                     nameof(ListPriceText), nameof(ProposedPriceText), nameof(HasDiscount), nameof(DiscountText),
                     nameof(ValidUntilText), nameof(SentAtText), nameof(DecidedAtText), nameof(ExpiryReason),
                     nameof(HasExpiryReason), nameof(Notes), nameof(HasNotes), nameof(IsStillRunning), nameof(DaysLeftText),
                     nameof(DaysLeftBgKey), nameof(DaysLeftFgKey), nameof(HasLead), nameof(LeadText), nameof(CanRefuse),
                     nameof(CanCancel), nameof(IsDeadEnd), nameof(HasOverflow), nameof(ShowsPrintIcon),
                     nameof(ShowsPropertyIcon), nameof(EntityDisplayName)
                 })
            this.RaisePropertyChanged(name);
    }

    private async Task LeadAsync()
    {
        // Works on the quote as last loaded; before the first load finishes, the command does
        // nothing.
        if (Quote is not { } quote) return;
        // Clears the message of a previous action, so only this action's outcome is shown.
        InfoMessage = string.Empty;
        if (quote.Status == QuoteStatus.Draft)
        {
            await RunAsync(async () =>
            {
                // When the outcome reports the quote as not sent, the suspended-by-validation
                // message is shown; RunAsync still reloads the quote in both cases.
                var outcome = await _quotes.SendAsync(quote.Id);
                if (!outcome.Sent)
                    InfoMessage = LanguageLocalizer.Instance["QuoteSuspendedByValidation"];
            });
            return;
        }

        // Any status other than draft or sent leaves the lead action with nothing to do.
        if (quote.Status != QuoteStatus.Sent) return;
        // An error from the helper is shown even if acceptance is also reported. Only an accepted
        // quote sets the info message and triggers a reload.
        var accepted = await QuoteAcceptance.AcceptAsync(quote, _quotes, _apartments, _premises, _parkings);
        if (!string.IsNullOrEmpty(accepted.Error))
            DisplayError(accepted.Error);
        if (!accepted.Accepted) return;
        InfoMessage = accepted.Info ?? string.Empty;
        await InitializeAsync();
    }

    private async Task CancelAsync()
    {
        if (!CanCancel) return;
        // The confirmation window needs the desktop main window as its owner; under any other
        // application lifetime the command does nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;

        // The cancel call sits inside the confirmation's callback and goes through RunAsync. It
        // therefore runs only on confirm, and it reloads the quote on success.
        var dialog = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(
                () => RunAsync(() => _quotes.CancelAsync(_context.QuoteId)),
                LanguageLocalizer.Instance["QuoteCancelConfirm"],
                confirmText: LanguageLocalizer.Instance["Cancel"],
                actionType: ConfirmationNature.Danger)
        };
        await dialog.ShowDialog(lifetime.MainWindow!);
    }

    private async Task OpenClientAsync()
    {
        // Both a loaded quote and a true CanOpen for "client" are needed; otherwise the command
        // does nothing.
        if (Quote is not { } quote || !_entityUi.CanOpen("client")) return;
        await _entityUi.OpenDetailAsync(new EntityRef("client", quote.ClientId));
    }

    private async Task OpenPropertyAsync()
    {
        if (Quote is not { } quote) return;
        // Maps the property kind to the entity key used to open its detail page; any kind not
        // listed falls back to "listing".
        var key = quote.PropertyKind switch
        {
            PropertyKind.Apartment => "apartment",
            PropertyKind.Local => "local",
            PropertyKind.Parking => "parking",
            _ => "listing"
        };
        if (!_entityUi.CanOpen(key)) return;
        await _entityUi.OpenDetailAsync(new EntityRef(key, quote.PropertyId));
    }

    /// <summary>Runs one service call; a failure shows its message, a success reloads the quote.</summary>
    private async Task RunAsync(Func<Task> action, bool reload = true)
    {
        try
        {
            await action();
            // The reload follows only a successful call. A failure is logged with the quote id and
            // its message displayed, and the loaded data stays as it was.
            if (reload) await InitializeAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Action sur le devis {QuoteId}", _context.QuoteId);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Converts to local time and formats day, abbreviated month and year in the localizer's
    /// culture; a missing date shows "—".
    /// </summary>
    private static string ShortDate(DateTime? date)
        => date is { } d ? d.ToLocalTime().ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture) : "—";
}
