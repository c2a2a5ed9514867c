/*
 * Runs the rental leases page. It fetches leases from ILeaseAppService filtered by status, narrows
 * them locally by search text, arrears and end horizon, then sorts and pages them into LeaseRow
 * items, and exposes commands for actions on each lease and each rent. Changes to filter
 * properties go through reactive subscriptions that reload the list, and search typing is
 * debounced first. The settle, terminate, notice and deposit dialogs share one pattern: Begin
 * stores the target row in a nullable property, RaiseState pushes the derived Is… flags, and
 * Confirm calls the service through RunAsync, which reloads the list or shows a localized error.
 * Details, editor, indexation and inspection views open as side panels through
 * SlidingContentService.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Lists;
using CytaVex.Modularity;
using CytaVex.Print.Documents;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>Le tableau des baux des locations, avec ses actions.</summary>
public class LeasesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    /// <summary>
    /// Service behind every lease read and mutation here: listing, rents, activation, renewal,
    /// deletion, termination, notice, deposit and rent settlement.
    /// </summary>
    private readonly ILeaseAppService _leases;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// Holds the full list after filtering, before sorting and paging, and is kept between loads.
    /// Slice can then re-sort or change page from it without fetching again.
    /// </summary>
    private List<LeaseDto> _filtered = new();
    /// <summary>
    /// Entity type keys passed to IEntityUi, both to check whether a detail view can be opened and
    /// to build the EntityRef that opens it.
    /// </summary>
    private const string ListingEntityType = "listing";
    private const string ClientEntityType = "client";

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Lease" };

    public LeasesViewModel(ILeaseAppService leases, IEntityUi entityUi, IScreen? screen = null)
    {
        _leases = leases;
        _entityUi = entityUi;
        HostScreen = screen;

        // Each command wraps a private method. Commands that take a row receive it as their
        // parameter from the view.
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        OpenListingCommand = ReactiveCommand.CreateFromTask<LeaseRow>(OpenListingAsync);
        OpenTenantCommand = ReactiveCommand.CreateFromTask<LeaseRow>(OpenTenantAsync);
        ResetFiltersCommand = ReactiveCommand.CreateFromTask(ResetFiltersAsync);
        // OpenCommand takes an untyped parameter and acts only when it is a LeaseRow. Any other
        // value completes without doing anything.
        OpenCommand = ReactiveCommand.CreateFromTask<object>(parameter =>
            parameter is LeaseRow row ? OpenDetailAsync(row) : Task.CompletedTask);
        NewLeaseCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        EditCommand = ReactiveCommand.CreateFromTask<LeaseRow>(row => OpenEditorAsync(row.Dto));
        // The picker is opened for the "lease" category, and the callback creates a fresh letter
        // service for the key the user picks, filled from this row's DTO.
        PrintLetterCommand = ReactiveCommand.CreateFromTask<LeaseRow>(row =>
            CompanyDocumentPicker.OpenAsync("lease", key => ApplicationServiceProvider.CreatePerCallService<ICompanyLetterService>().OpenForLeaseAsync(key, row.Dto)));
        ToggleRentsCommand = ReactiveCommand.CreateFromTask<LeaseRow>(ToggleRentsAsync);
        ActivateCommand = ReactiveCommand.CreateFromTask<LeaseRow>(row => RunAsync(() => _leases.ActivateAsync(row.Id)));
        // Renewal passes the lease's own DurationMonths back, so a 12-month lease is renewed for
        // another 12 months.
        RenewCommand = ReactiveCommand.CreateFromTask<LeaseRow>(row => RunAsync(() => _leases.RenewAsync(row.Id, row.Dto.DurationMonths)));
        DeleteCommand = ReactiveCommand.CreateFromTask<LeaseRow>(ConfirmDeleteAsync);
        PrintReceiptCommand = ReactiveCommand.CreateFromTask<LeaseRentRow>(PrintReceiptAsync);
        OpenCashierCommand = ReactiveCommand.CreateFromTask<LeaseRentRow>(OpenCashierAsync);
        // Pre-fills the amount with what is still due on the rent. RaiseState must follow, because
        // IsSettling and SettleCaption are derived from SettlingRent and are not raised on their
        // own.
        BeginSettleCommand = ReactiveCommand.Create<LeaseRentRow>(rent =>
        {
            SettlingRent = rent;
            SettleAmount = rent.Dto.Remaining;
            RaiseState();
        });
        DismissSettleCommand = ReactiveCommand.Create(() =>
        {
            SettlingRent = null;
            RaiseState();
        });
        ConfirmSettleCommand = ReactiveCommand.CreateFromTask(ConfirmSettleAsync);
        // The reason is cleared on each opening, so text typed for one lease never carries over to
        // another.
        BeginTerminateCommand = ReactiveCommand.Create<LeaseRow>(row =>
        {
            TerminatingLease = row;
            TerminationReason = string.Empty;
            RaiseState();
        });
        DismissTerminateCommand = ReactiveCommand.Create(() =>
        {
            TerminatingLease = null;
            RaiseState();
        });
        ConfirmTerminateCommand = ReactiveCommand.CreateFromTask(ConfirmTerminateAsync);
        // Congé à l'initiative du locataire.
        BeginNoticeCommand = ReactiveCommand.Create<LeaseRow>(row =>
        {
            NoticingLease = row;
            NoticeReceivedDate = DateTime.Today;
            // Date d'effet proposée : un mois plus tard, modifiable dans le dialogue.
            NoticeEffectiveDate = DateTime.Today.AddMonths(1);
            RaiseState();
        });
        DismissNoticeCommand = ReactiveCommand.Create(() =>
        {
            NoticingLease = null;
            RaiseState();
        });
        ConfirmNoticeCommand = ReactiveCommand.CreateFromTask(ConfirmNoticeAsync);
        // États des lieux d'entrée et de sortie.
        EntryInspectionCommand = ReactiveCommand.CreateFromTask<LeaseRow>(row => OpenInspectionAsync(row, InspectionKind.Entry));
        ExitInspectionCommand = ReactiveCommand.CreateFromTask<LeaseRow>(row => OpenInspectionAsync(row, InspectionKind.Exit));
        // Régularisation des charges récupérables du lot du bail.
        ChargesCommand = ReactiveCommand.CreateFromTask<LeaseRow>(OpenChargesAsync);
        // This command is asynchronous because the exit inspection comparison runs before
        // RaiseState. IsSettlingDeposit is raised only at the end, so the dialog appears once the
        // note has been pre-filled or the comparison has failed.
        BeginDepositCommand = ReactiveCommand.CreateFromTask<LeaseRow>(async row =>
        {
            SettlingDepositLease = row;
            DepositNote = string.Empty;
            // The first option in DepositOutcomeOptions is Refunded, so Refunded is the default
            // choice.
            SelectedDepositOutcome = DepositOutcomeOptions[0];
            // L'état des lieux de sortie, comparé à celui d'entrée, pré-remplit la note des
            // retenues potentielles.
            try
            {
                var degradations = await ApplicationServiceProvider.CreatePerCallService<ILeaseInspectionService>().CompareAsync(row.Id);
                if (degradations.Count > 0)
                {
                    // Rooms are joined with " ; ", and a room's exit note is added in parentheses
                    // when it has one. Rooms Kitchen with note "stain" and Hall without a note
                    // give: prefix, then "Kitchen (stain) ; Hall".
                    DepositNote = LanguageLocalizer.Instance["DepositExitInspectionPrefix"] + " "
                        + string.Join(" ; ", degradations.Select(d => string.IsNullOrEmpty(d.ExitNote) ? d.Room : $"{d.Room} ({d.ExitNote})"));
                }
            }
            catch (Exception exception)
            {
                // A failed comparison is only logged. The dialog still opens, with an empty note.
                AppLog.Error(exception, "Comparaison des états des lieux");
            }
            RaiseState();
        });
        DismissDepositCommand = ReactiveCommand.Create(() =>
        {
            SettlingDepositLease = null;
            RaiseState();
        });
        ConfirmDepositCommand = ReactiveCommand.CreateFromTask(ConfirmDepositAsync);
        IndexationCommand = ReactiveCommand.CreateFromTask<LeaseRow>(OpenIndexationAsync);

        // WhenAnyValue emits the current values as soon as it is subscribed, and Skip(1) drops
        // that first emission so the constructor does not start a reload. Any later filter change
        // goes back to page 1 before reloading, since the old page may no longer exist.
        this.WhenAnyValue(x => x.StatusFilter, x => x.WithArrearsOnly, x => x.EndingWithinMonths)
            .Skip(1).Subscribe(filters =>
            {
                CurrentPage = 1;
                this.RaisePropertyChanged(nameof(ActiveFilterCount));
                _ = LoadAsync();
            });
        // Throttle waits until typing has stopped for 250 ms and then emits once on a background
        // scheduler. ObserveOn brings that emission back to the UI thread before LoadAsync touches
        // bound properties. A search change does not reset the page here; Slice handles a page
        // that falls out of range.
        this.WhenAnyValue(x => x.SearchText).Skip(1).Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler).Subscribe(text => _ = LoadAsync());
        // HasLeases is computed from Leases, so it is raised again each time Slice assigns a new
        // collection.
        this.WhenAnyValue(x => x.Leases).Subscribe(_ => this.RaisePropertyChanged(nameof(HasLeases)));

        CurrentPage = 1;
        Columns = DeclareColumns();
        // ErrorMessage and HasError only forward the base class's load error state, so they are
        // raised again whenever LoadErrorText changes.
        this.WhenAnyValue(x => x.LoadErrorText).Subscribe(_ =>
        {
            this.RaisePropertyChanged(nameof(ErrorMessage));
            this.RaisePropertyChanged(nameof(HasError));
        });
        BeginLoading();
    }

    public IScreen? HostScreen { get; }
    /// <summary>
    /// Builds a new five-character value from a fresh GUID on each read.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    /// <summary>
    /// The base class's hooks are routed here: a full load refetches from the service, while a page
    /// change only re-slices _filtered.
    /// </summary>
    protected override Task OnLoadAsync() => LoadAsync();
    protected override Task LoadPageAsync() { Slice(); return Task.CompletedTask; }

    /// <summary>La page affichée des baux filtrés et triés.</summary>
    [Reactive] public System.Collections.ObjectModel.ObservableCollection<LeaseRow> Leases { get; set; } = new();

    /// <summary>
    /// Null means no status filter, and the value is passed straight to GetAllAsync, so status is
    /// the only filter applied by the service.
    /// </summary>
    [Reactive] public LeaseStatus? StatusFilter { get; set; }

    /// <summary>Recherche libre — locataire, bien ou numéro.</summary>
    [Reactive] public string SearchText { get; set; } = string.Empty;

    /// <summary>Ne montre que les baux en impayé.</summary>
    [Reactive] public bool WithArrearsOnly { get; set; }

    /// <summary>Baux dont la fin tombe dans les N prochains mois ; <c>null</c> = sans
    /// restriction.</summary>
    [Reactive] public int? EndingWithinMonths { get; set; }

    /// <summary>Les horizons d'échéance proposés dans le filtre.</summary>
    public List<LeaseHorizonOption> HorizonOptions { get; } = BuildHorizonOptions();

    /// <summary>
    /// The null entry maps to "All" and clears EndingWithinMonths. The other entries offer horizons
    /// of 1, 3 or 6 months, filled into the same localized format.
    /// </summary>
    private static List<LeaseHorizonOption> BuildHorizonOptions()
    {
        var loc = LanguageLocalizer.Instance;
        return
        [
            new(null, loc["All"]),
            new(1, string.Format(loc["LeaseEndingWithinFormat"], 1)),
            new(3, string.Format(loc["LeaseEndingWithinFormat"], 3)),
            new(6, string.Format(loc["LeaseEndingWithinFormat"], 6))
        ];
    }

    /// <summary>
    /// Summarises every lease left after filtering, not just the displayed page. LoadAsync rebuilds
    /// it on each successful load.
    /// </summary>
    [Reactive] public string? SummaryText { get; set; } = string.Empty;

    /// <summary>Filtre de statut — « Tous » d'abord.</summary>
    public List<LeaseStatusOption> StatusOptions { get; } =
    [
        new(null, LanguageLocalizer.Instance["All"]),
        new(LeaseStatus.Draft, LanguageLocalizer.Instance["LeaseStatus_Draft"]),
        new(LeaseStatus.Active, LanguageLocalizer.Instance["LeaseStatus_Active"]),
        new(LeaseStatus.Terminated, LanguageLocalizer.Instance["LeaseStatus_Terminated"]),
        new(LeaseStatus.Expired, LanguageLocalizer.Instance["LeaseStatus_Expired"])
    ];

    /// <summary>Le bail dont la résiliation est en cours de saisie — <c>null</c> hors dialogue.</summary>
    [Reactive] public LeaseRow? TerminatingLease { get; set; }

    /// <summary>Le bail dont un congé du locataire est en cours de saisie — <c>null</c> hors
    /// dialogue. La date d'effet est préremplie et reste modifiable.</summary>
    [Reactive] public LeaseRow? NoticingLease { get; set; }

    /// <summary>La date de réception du congé en cours de saisie.</summary>
    [Reactive] public DateTime? NoticeReceivedDate { get; set; }

    /// <summary>La date d'effet du congé en cours de saisie.</summary>
    [Reactive] public DateTime? NoticeEffectiveDate { get; set; }

    /// <summary>Le bail dont le dépôt de garantie est en cours de règlement — <c>null</c> hors
    /// dialogue.</summary>
    [Reactive] public LeaseRow? SettlingDepositLease { get; set; }

    /// <summary>
    /// Both options wrap a DepositOutcome value. ConfirmDepositAsync sends the selected option's
    /// Value to the service.
    /// </summary>
    public List<DepositOutcomeOption> DepositOutcomeOptions { get; } =
    [
        new(DepositOutcome.Refunded, LanguageLocalizer.Instance["LeaseDepositRefund"]),
        new(DepositOutcome.Withheld, LanguageLocalizer.Instance["LeaseDepositWithhold"])
    ];

    /// <summary>
    /// Set to the first option each time the deposit dialog opens. ConfirmDepositAsync does nothing
    /// while it is null.
    /// </summary>
    [Reactive] public DepositOutcomeOption? SelectedDepositOutcome { get; set; }

    /// <summary>
    /// A note that is empty or only whitespace is sent to the service as null.
    /// </summary>
    [Reactive] public string? DepositNote { get; set; } = string.Empty;

    /// <summary>
    /// The Is… and caption properties below are computed and raise no change event of their own.
    /// RaiseState must be called after their source property changes.
    /// </summary>
    public bool IsNoticing => NoticingLease != null;

    public bool IsSettlingDeposit => SettlingDepositLease != null;

    /// <summary>
    /// Formats the lease number and its deposit amount for the dialog header, and is empty while no
    /// deposit dialog is open.
    /// </summary>
    public string DepositCaption => SettlingDepositLease == null ? string.Empty
        : string.Format(LanguageLocalizer.Instance["LeaseDepositCaptionFormat"], SettlingDepositLease.Number, Money.Format(SettlingDepositLease.Dto.DepositAmount));

    /// <summary>Le dialogue de la résiliation anticipée est affiché.</summary>
    public bool IsTerminating => TerminatingLease != null;

    /// <summary>Le motif saisi pour la résiliation anticipée.</summary>
    [Reactive] public string TerminationReason { get; set; } = string.Empty;

    /// <summary>Y a-t-il des baux sur la page affichée.</summary>
    public bool HasLeases => Leases.Count > 0;
    /// <summary>The page's error banner: the list's load error, if any.</summary>
    public string ErrorMessage => LoadErrorText;
    /// <summary>
    /// Mirrors the base class's HasLoadError flag for the page banner.
    /// </summary>
    public bool HasError => HasLoadError;

    /// <summary>
    /// The command properties are assigned once in the constructor and never replaced.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> NewLeaseCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> OpenListingCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> OpenTenantCommand { get; }
    /// <summary>Ouvre la fiche de détail du bail (carte cliquable).</summary>
    public ReactiveCommand<object, Unit> OpenCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> EditCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> PrintLetterCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> ToggleRentsCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> ActivateCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> RenewCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> BeginDepositCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissDepositCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmDepositCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> IndexationCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> BeginNoticeCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissNoticeCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmNoticeCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> EntryInspectionCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> ExitInspectionCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> ChargesCommand { get; }
    public ReactiveCommand<LeaseRentRow, Unit> PrintReceiptCommand { get; }

    /// <summary>Ouvre la pièce de caisse du règlement du loyer.</summary>
    private async Task OpenCashierAsync(LeaseRentRow row)
    {
        // Rents without a cashier document return silently. The pattern also returns on a null
        // row, because row?. gives null.
        if (row?.Dto.CashierId is not { } cashierId)
            return;
        try
        {
            // A new document service is created for each call and not kept in a field.
            var documents = ApplicationServiceProvider.CreatePerCallService<IReceiptDocumentService>();
            await documents.OpenAsync(cashierId);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Ouverture de la pièce de caisse d'un loyer");
            // Unlike Fail, this shows the raw exception message without looking it up in the
            // localizer.
            DisplayError(exception.Message);
        }
    }

    /// <summary>Produit la quittance du loyer.</summary>
    private async Task PrintReceiptAsync(LeaseRentRow row)
    {
        // Nothing happens when no rent row is passed. Otherwise the receipt is requested by the
        // rent's own Id.
        if (row == null)
            return;
        try
        {
            var documents = ApplicationServiceProvider.CreatePerCallService<IRentReceiptDocumentService>();
            await documents.OpenAsync(row.Dto.Id);
        }
        catch (Exception exception)
        {
            // The error is logged and its raw message shown. The rent list is not reloaded,
            // because nothing has changed.
            AppLog.Error(exception, "Quittance de loyer");
            DisplayError(exception.Message);
        }
    }
    public ReactiveCommand<LeaseRentRow, Unit> OpenCashierCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> DeleteCommand { get; }
    public ReactiveCommand<LeaseRow, Unit> BeginTerminateCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissTerminateCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmTerminateCommand { get; }
    public ReactiveCommand<LeaseRentRow, Unit> BeginSettleCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissSettleCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmSettleCommand { get; }

    /// <summary>Le loyer en cours de règlement — <c>null</c> hors dialogue.</summary>
    [Reactive] public LeaseRentRow? SettlingRent { get; set; }

    /// <summary>Le montant reçu saisi pour ce règlement.</summary>
    [Reactive] public decimal SettleAmount { get; set; }

    /// <summary>Les moyens de règlement proposés.</summary>
    public IEnumerable<CashierType> PaymentMethods { get; } = Enum.GetValues<CashierType>();

    /// <summary>Le moyen de règlement saisi pour ce loyer.</summary>
    [Reactive] public CashierType SettleMethod { get; set; }

    /// <summary>Le dialogue du règlement d'un loyer est affiché.</summary>
    public bool IsSettling => SettlingRent != null;

    /// <summary>Rappel du loyer concerné et de ce qui est dû encore.</summary>
    public string SettleCaption => SettlingRent == null
        ? string.Empty
        : SettlingRent.PeriodText + " — " + SettlingRent.RemainingText;

    /// <summary>
    /// Flow: clear the old load error, fetch by status, apply local filters one after another,
    /// store the result, slice the current page, then rebuild the summary from the whole filtered
    /// set. Any exception, including one from the service, ends in the catch block, so a failed
    /// load leaves _filtered and the page as they were.
    /// </summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            var all = await _leases.GetAllAsync(StatusFilter);
            // Trim removes spaces around the search text, and the match ignores case. Searching "
            // dup " looks for "dup" inside the lease number, the tenant name and the property
            // label.
            var search = SearchText.Trim();
            if (!string.IsNullOrWhiteSpace(search))
                all = all.Where(lease => lease.Number.Contains(search, StringComparison.OrdinalIgnoreCase)
                         || lease.TenantName.Contains(search, StringComparison.OrdinalIgnoreCase)
                         || lease.PropertyLabel.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            if (WithArrearsOnly)
                all = all.Where(lease => lease.OverdueTotal > decimal.Zero).ToList();
            if (EndingWithinMonths is { } horizonMonths)
            {
                // Only leases ending from today up to today plus N months, both ends included,
                // pass this filter. Leases that have already ended drop out.
                var horizon = DateTime.Today.AddMonths(horizonMonths);
                all = all.Where(lease => lease.EndDate.Date >= DateTime.Today && lease.EndDate.Date <= horizon).ToList();
            }
            _filtered = all;
            Slice();
            // Le bandeau résume l'ensemble affiché, pas la seule page
            var overdueTotal = all.Sum(lease => lease.OverdueTotal);
            SummaryText = string.Format(
                LanguageLocalizer.Instance["LeasesSummaryFormat"],
                Plural.Format(all.Count, "CountLeaseOne", "CountLeaseMany"),
                Plural.Format(all.Count(lease => lease.Status == LeaseStatus.Active), "CountActiveOne", "CountActiveMany"),
                Money.Format(overdueTotal));
            // The dialog flags and HasLeases are refreshed together after the new page and summary
            // are in place.
            RaiseState();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Chargement des baux");
            Fail(exception);
            // The exception message is used as the localization key for the load error banner.
            DisplayLoadError(LanguageLocalizer.Instance[exception.Message]);
        }
    }

    /// <summary>
    /// Six columns are declared. Every column except Period has a matching key in Order, so Period
    /// cannot be sorted by key.
    /// </summary>
    private static ListColumnSet DeclareColumns() => new("Leases", "Number", true,
        new ColumnOption("Number", "Number", true, true, true),
        new ColumnOption("Tenant", "Tenant", true, false, true),
        new ColumnOption("Property", "Property", true, false, true),
        new ColumnOption("Period", "Period", true, false, false),
        new ColumnOption("MonthlyRent", "MonthlyRent", true, false, true),
        new ColumnOption("Status", "Status", true, false, true));

    /// <summary>Les clés de tri des baux, décroissant par défaut, l'identifiant en départage.</summary>
    private static readonly SortKeyMap<LeaseDto> Order = SortKeyMap<LeaseDto>.KeyedBy("Number", lease => lease.Id)
        .DescendingByDefault()
        .Add("Number", lease => lease.Number).Add("Tenant", lease => lease.TenantName)
        .Add("Property", lease => lease.PropertyLabel).Add("MonthlyRent", lease => lease.MonthlyRent)
        .Add("Status", lease => lease.Status);

    /// <summary>Découpe les baux filtrés et triés à la page en cours.</summary>
    private void Slice()
    {
        // Sorting is applied to the whole filtered set before paging, so the order holds across
        // pages and not only within one.
        var filtered = Order.Apply(_filtered, CurrentSort).ToList();
        // When the page offset is at or past the end of the list, for example an offset of 40 with
        // only 25 matches, paging goes back to page 1. PageSkipCount is then read again for the
        // Skip.
        if (CurrentPage > 1 && PageSkipCount >= filtered.Count)
            CurrentPage = 1;
        var page = filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        // New LeaseRow objects are built on every slice, so the expanded state and loaded rents of
        // the earlier rows are not carried over.
        Leases = new System.Collections.ObjectModel.ObservableCollection<LeaseRow>(page.Select(dto => new LeaseRow(dto)));
        // The total passed is the full filtered count, while the page count covers only the rows
        // shown.
        UpdatePagingTotals(_filtered.Count, page.Count);
    }

    /// <summary>Ouvre la fiche du bien — depuis le tableau, comme depuis une ligne.</summary>
    private async Task OpenListingAsync(LeaseRow? row)
    {
        // Acts only when the lease has a listing id and the entity UI can open listings. Otherwise
        // it returns without a message.
        if (row?.Dto.ListingId is not { } listingId)
            return;
        if (!_entityUi.CanOpen(ListingEntityType))
            return;
        await _entityUi.OpenDetailAsync(new EntityRef(ListingEntityType, listingId));
    }

    /// <summary>Ouvre la fiche du locataire — depuis le tableau, comme depuis une ligne.</summary>
    private async Task OpenTenantAsync(LeaseRow? row)
    {
        // An empty Guid is treated as "no tenant", so nothing is opened.
        if (row == null || row.Dto.TenantId == Guid.Empty)
            return;
        if (!_entityUi.CanOpen(ClientEntityType))
            return;
        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef(ClientEntityType, row.Dto.TenantId));
        }
        catch (Exception exception)
        {
            // The tenant id is passed as a structured log argument. Fail then shows the localized
            // message.
            AppLog.Error(exception, "Ouverture du locataire {TenantId}", row.Dto.TenantId);
            Fail(exception);
        }
    }

    /// <summary>Ouvre la fiche du bail sélectionné dans le panneau latéral.</summary>
    private async Task OpenDetailAsync(LeaseRow row)
    {
        var context = new LeaseDetailContext(row.Id);
        // The view model is created through the service provider with the context as its
        // constructor argument, then cast to its concrete type.
        var detail = (LeaseDetailViewModel)ApplicationServiceProvider.CreateInstance(typeof(LeaseDetailViewModel), [context]);
        var current = SlidingContentService.Instance;
        await current.OpenSlidingContentAsync<LeaseDetailViewModel>(detail);
        // Reloads after the panel call returns, so the list reflects what was done in the panel.
        await LoadAsync();
    }

    /// <summary>Réinitialise les filtres et recharge les baux.</summary>
    private async Task ResetFiltersAsync()
    {
        // Each filter is put back to its empty value. The filter subscription also fires for the
        // three watched properties and the search throttle for SearchText, so extra reloads can
        // follow the one awaited here.
        StatusFilter = null;
        SearchText = string.Empty;
        WithArrearsOnly = false;
        EndingWithinMonths = null;
        CurrentPage = 1;
        this.RaisePropertyChanged(nameof(ActiveFilterCount));
        await LoadAsync();
    }

    /// <summary>Ouvre ou replie les loyers d'un bail — repliés, la liste des baux ne s'alourdit pas.</summary>
    private async Task ToggleRentsAsync(LeaseRow row)
    {
        // The flag flips first, so the view expands at once while the rents load.
        row.IsExpanded = !row.IsExpanded;
        // Rents are fetched only on expansion, and only when the row has none yet. A lease with no
        // rents at all is therefore queried again on each expansion.
        if (row.IsExpanded && row.Rents.Count == 0)
        {
            try
            {
                await ReloadRentsAsync(row);
            }
            catch (Exception exception)
            {
                AppLog.Error(exception, "Chargement des loyers d'un bail");
                // If loading fails, the row collapses again, so an empty expanded panel is not
                // left open.
                row.IsExpanded = false;
                Fail(exception);
            }
        }
    }

    /// <summary>
    /// Replaces the row's rent collection with a fresh one and raises HasRents, which is derived
    /// from it.
    /// </summary>
    private async Task ReloadRentsAsync(LeaseRow row)
    {
        var rents = await _leases.GetRentsAsync(row.Id);
        row.Rents = new System.Collections.ObjectModel.ObservableCollection<LeaseRentRow>(rents.Select(rent => new LeaseRentRow(rent)));
        row.RaisePropertyChanged(nameof(LeaseRow.HasRents));
    }

    /// <summary>Ouvre l'éditeur du bail, en création ou en modification.</summary>
    private async Task OpenEditorAsync(LeaseDto? edit)
    {
        // A null DTO opens the editor in creation mode; the row's DTO opens it for editing. The
        // list reloads afterwards in both cases.
        var context = new LeaseEditorContext(edit);
        var editor = (AddEditLeaseViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditLeaseViewModel), [context]);
        var current = SlidingContentService.Instance;
        await current.OpenSlidingContentAsync<AddEditLeaseViewModel>(editor);
        await LoadAsync();
    }

    /// <summary>Demande confirmation avant de supprimer un bail — le service contrôle,
    /// l'erreur éventuelle s'affiche.</summary>
    private async Task ConfirmDeleteAsync(LeaseRow row)
    {
        // The dialog needs a main window to attach to. Under any other application lifetime the
        // command returns without deleting anything.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;
        // The confirm action deletes through RunAsync, which reloads the list or shows the
        // localized error. The cancel action does nothing.
        var dialog = new ConfirmationViewModel(
            () => RunAsync(async () => { await _leases.DeleteAsync(row.Id); return null; }),
            string.Format(LanguageLocalizer.Instance["LeaseDeleteConfirmFormat"], row.Number),
            ConfirmationNature.Delete,
            null,
            () => Task.CompletedTask);
        var window = new ConfirmationWindow { DataContext = dialog };
        // ShowDialog is awaited, so the command stays running until the confirmation window
        // closes.
        await window.ShowDialog(lifetime.MainWindow);
    }

    /// <summary>Confirme le règlement du loyer sélectionné — puis rafraîchit le bail pour que
    /// ses soldes et son total s'affichent à jour.</summary>
    private async Task ConfirmSettleAsync()
    {
        // The rent is captured before any await, so the dialog state can be cleared later without
        // losing the target.
        var rent = SettlingRent;
        if (rent == null)
            return;
        await RunAsync(async () =>
        {
            // The amount and the payment method come from what was entered in the dialog.
            await _leases.SettleRentAsync(rent.Dto.Id, SettleAmount, SettleMethod);
            return null;
        });
        // RunAsync catches service errors, so the dialog closes whether or not the settlement
        // succeeded.
        SettlingRent = null;
        RaiseState();
        // Les loyers de la ligne concernée sont rechargés.
        var lease = Leases.FirstOrDefault(l => l.Rents.Any(r => r.Dto.Id == rent.Dto.Id));
        if (lease != null)
            await ReloadRentsAsync(lease);
    }

    /// <summary>Confirme la résiliation anticipée du bail sélectionné.</summary>
    private async Task ConfirmTerminateAsync()
    {
        var row = TerminatingLease;
        if (row == null)
            return;
        // Termination always takes effect today, with the reason typed in the dialog.
        await RunAsync(async () => await _leases.TerminateAsync(row.Id, DateTime.Today, TerminationReason));
        TerminatingLease = null;
        RaiseState();
    }

    /// <summary>Confirme le congé à l'initiative du locataire, avec ses dates de réception et
    /// d'effet.</summary>
    private async Task ConfirmNoticeAsync()
    {
        var row = NoticingLease;
        // Both dates are required. If either is null, the command returns and the dialog stays
        // open.
        if (row == null
            || NoticeReceivedDate is not { } received
            || NoticeEffectiveDate is not { } effect)
            return;
        await RunAsync(() => _leases.GiveNoticeAsync(row.Id, received, effect));
        NoticingLease = null;
        RaiseState();
    }

    /// <summary>Confirme le règlement du dépôt de garantie du bail sélectionné.</summary>
    private async Task ConfirmDepositAsync()
    {
        var row = SettlingDepositLease;
        if (row == null || SelectedDepositOutcome is null)
            return;
        var outcome = SelectedDepositOutcome;
        // The outcome is captured before the await, and its Value is sent with the note, or with
        // null when the note is blank.
        await RunAsync(() => _leases.SettleDepositAsync(row.Id, outcome.Value, string.IsNullOrWhiteSpace(DepositNote) ? null : DepositNote));
        SettlingDepositLease = null;
        RaiseState();
    }

    /// <summary>Ouvre l'indexation des loyers du bail sélectionné dans le panneau latéral ; si
    /// les loyers ont changé, la liste est rechargée.</summary>
    private async Task OpenIndexationAsync(LeaseRow row)
    {
        // The context carries the lease's identity, its tenant name and its current annual
        // indexation rate.
        var context = new LeaseIndexationContext(row.Id, row.Number, row.TenantName, row.Dto.AnnualIndexationPercent);
        var vm = (LeaseIndexationViewModel)ApplicationServiceProvider.CreateInstance(typeof(LeaseIndexationViewModel), [context]);
        var current = SlidingContentService.Instance;
        await current.OpenSlidingContentAsync<LeaseIndexationViewModel>(vm);
        // The list reloads only when the panel reports that rents changed. Closing without changes
        // costs no fetch.
        if (vm.RentsChanged)
            await LoadAsync();
    }

    /// <summary>Exécute une action de service puis recharge la liste.</summary>
    private async Task RunAsync(Func<Task<object?>> action)
    {
        // Any service action here is followed by a full reload, and any exception from the action
        // or the reload goes to Fail instead of leaving the command.
        try
        {
            await action();
            await LoadAsync();
        }
        catch (Exception exception)
        {
            Fail(exception);
        }
    }

    /// <summary>Exécute une action de service et ignore son résultat.</summary>
    private Task RunAsync<T>(Func<Task<T>> action) => RunAsync(async () => (object?)await action());

    /// <summary>Affiche l'erreur, traduite.</summary>
    private void Fail(Exception exception)
    {
        // The exception message is the lookup key, so service errors are shown through the
        // localizer.
        DisplayError(LanguageLocalizer.Instance[exception.Message]);
        RaiseState();
    }

    private void RaiseState()
    {
        // Raises every property derived from the dialog state and from Leases, in one pass. These
        // properties have no backing setter that raises them.
        foreach (var property in new[] { nameof(HasLeases), nameof(IsTerminating), nameof(IsSettling), nameof(SettleCaption), nameof(IsSettlingDeposit), nameof(DepositCaption), nameof(IsNoticing) })
            this.RaisePropertyChanged(property);
    }

    private async Task OpenInspectionAsync(LeaseRow? row, InspectionKind kind)
    {
        // A null row does nothing. The context carries the lease id, its number and whether this
        // is the entry or exit inspection.
        if (row == null)
            return;
        var context = new LeaseInspectionContext(row.Id, row.Dto.Number, kind);
        var panel = (LeaseInspectionPanelViewModel)ApplicationServiceProvider.CreateInstance(typeof(LeaseInspectionPanelViewModel), [context]);
        var current = SlidingContentService.Instance;
        await current.OpenSlidingContentAsync<LeaseInspectionPanelViewModel>(panel);
    }

    private async Task OpenChargesAsync(LeaseRow? row)
    {
        // Charges are regularised per listing, so a lease without a listing id returns silently.
        if (row?.Dto.ListingId is not { } listingId)
            return;
        try
        {
            var host = ApplicationServiceProvider.ResolveService<IRentalChargeUiHost>();
            // The host is resolved from the service provider instead of being created per call,
            // and the regularisation covers the current calendar year.
            await host.OpenRegularisationAsync(listingId, DateTime.Today.Year);
        }
        catch (Exception exception)
        {
            // Failures go through Fail, so the localized message appears and the dialog flags are
            // raised again.
            Fail(exception);
        }
    }

}
