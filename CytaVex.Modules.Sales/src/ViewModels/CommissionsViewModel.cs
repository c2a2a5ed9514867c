/*
 * Loads commissions one page at a time from the commission service and keeps three per-status
 * totals matched to the same filters. It also exposes commands to validate a commission, mark it
 * paid, change its seller and export the filtered rows. BuildRequest turns the seller, status and
 * period filters into one request, which paging, totals and export all share. Every filter change
 * goes back to page 1 and reloads. A successful server action reloads the page, so the rows, their
 * allowed actions and the totals come from the server again. The seller-change panel keeps its
 * target row in _sellerChangeTarget between opening, confirming and closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Sales;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Domain;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>Liste des commissions — le suivi financier du module Ventes (B8). La gouvernance (qui peut
/// valider, payer, changer le vendeur d'une commission ou ouvrir l'écran) est portée par le serveur ; l'UI
/// n'affiche les actions que si le document les autorise. Chargement paginé côté serveur et export CSV des
/// lignes filtrées.</summary>
public partial class CommissionsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    protected override System.Collections.Generic.IReadOnlyCollection<string> WatchedEntities =>
        ["Commission"];
    private readonly ICommissionAppService _commissions;
    private readonly IUserAppService _users;
    /// <summary>
    /// The row the seller-change panel is editing. Only OpenChangeSeller sets it and
    /// CloseChangeSeller clears it; ConfirmChangeSellerAsync does nothing while it is null.
    /// </summary>
    private CommissionRow? _sellerChangeTarget;

    public CommissionsViewModel(ICommissionAppService commissions, IUserAppService users, IScreen? screen = null)
    {
        _commissions = commissions;
        _users = users;
        // The null-forgiving operator only silences the warning, so HostScreen stays null when no
        // screen is passed.
        HostScreen = screen!;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        ValidateCommand = ReactiveCommand.CreateFromTask<CommissionRow>(ValidateAsync);
        MarkPaidCommand = ReactiveCommand.CreateFromTask<CommissionRow>(MarkPaidAsync);
        OpenChangeSellerCommand = ReactiveCommand.Create<CommissionRow>(OpenChangeSeller);
        CloseChangeSellerCommand = ReactiveCommand.Create(CloseChangeSeller);
        ConfirmChangeSellerCommand = ReactiveCommand.CreateFromTask(ConfirmChangeSellerAsync);
        DismissErrorCommand = ReactiveCommand.Create(ClearLoadError);
        // The page's error banner shows the load error; it follows LoadErrorText.
        this.WhenAnyValue(x => x.LoadErrorText).Subscribe(_ =>
        {
            this.RaisePropertyChanged(nameof(HasError));
            this.RaisePropertyChanged(nameof(ErrorMessage));
        });

        // Vendeur et état : rechargement immédiat de la première page.
        this.WhenAnyValue(x => x.SellerFilter, x => x.StatusFilter)
            .Skip(1)
            .Subscribe(filters =>
            {
                // Skip(1) drops the value WhenAnyValue emits on subscription, so building the view
                // model starts no load here. LoadAsync is not awaited, so it runs unobserved. The
                // filter labels are raised before the reload.
                RaiseFilterState();
                CurrentPage = 1;
                LoadAsync();
            });

        // Période : rechargement après une courte pause de saisie.
        this.WhenAnyValue(x => x.FromDate, x => x.ToDate)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(period =>
            {
                // Throttle emits on a background scheduler, and ObserveOn brings it back to the UI
                // thread before bound properties change. Setting FromDate and then ToDate within
                // 250 ms gives one reload, not two.
                RaiseFilterState();
                CurrentPage = 1;
                LoadAsync();
            });

        // Unlike the subscriptions, this awaits the load, so the command stays busy until the page
        // arrives.
        ApplyFiltersCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        ResetFiltersCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // The filters' change notifications are held until all of them are reset, so the
            // extra loads of page 1 that the seller/status and period subscriptions start use
            // the reset filters, like the awaited one.
            using (DelayChangeNotifications())
            {
                // FirstOrDefault picks the "All" entry, which has a null value and is listed
                // first. If sellers failed to load, SellerOptions is empty and this yields null,
                // which BuildRequest also treats as no seller filter.
                SellerFilter = SellerOptions.FirstOrDefault();
                StatusFilter = StatusOptions.FirstOrDefault();
                FromDate = null;
                ToDate = null;
            }
            // Leaving the using block releases the held notifications, so the seller/status reload
            // starts here. The period reload follows 250 ms later.
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        ClearSellerFilterCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // If the value actually changes, the seller/status subscription also starts its own
            // unawaited load alongside the awaited one below.
            SellerFilter = SellerOptions.FirstOrDefault();
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        ClearStatusFilterCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            StatusFilter = StatusOptions.FirstOrDefault();
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        ClearPeriodFilterCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            FromDate = null;
            ToDate = null;
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });

        Columns = DeclareColumns();
        BeginLoading();
    }

    public IScreen HostScreen { get; }

    /// <summary>
    /// Each read builds a new Guid and returns its first five characters, so the segment differs on
    /// every access.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    // Chemin d'initialisation commun : l'inscription au bus est faite par la base ; cette surcharge ne fait que
    // charger le filtre vendeur, puis une première page.
    protected override async Task OnLoadAsync()
    {
        // Sellers are fetched first so the seller filter and the change panel have their lists
        // before rows appear. LoadSellersAsync catches its own errors, so the page load still
        // runs.
        await LoadSellersAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Failures here are logged and shown in the banner with the raw exception message, which is
    /// not passed through the localizer.
    /// </summary>
    protected override Task ReportLoadFailureAsync(Exception exception)
    {
        AppLog.Error(exception, "Commissions initialization failed");
        DisplayLoadError(exception.Message);
        return Task.CompletedTask;
    }
    /// <summary>
    /// Each load replaces the whole collection instead of editing it, so the [Reactive] setter
    /// notifies the binding once.
    /// </summary>
    [Reactive] public ObservableCollection<CommissionRow> Commissions { get; set; } = [];
    [Reactive] public bool HasCommissions { get; set; }
    /// <summary>
    /// Both properties are computed from base state; the constructor subscription on LoadErrorText
    /// raises their change notifications.
    /// </summary>
    public bool HasError => HasLoadError;
    public string? ErrorMessage => LoadErrorText;

    // Filtres — vendeur, état et période.

    [Reactive] public ObservableCollection<CommissionSellerOption> SellerOptions { get; set; } = [];
    [Reactive] public CommissionSellerOption? SellerFilter { get; set; }
    /// <summary>
    /// The first entry's null value means every status. The labels are read once when the view
    /// model is built.
    /// </summary>
    public List<CommissionStatusOption> StatusOptions { get; } =
    [
        new(null, LanguageLocalizer.Instance["All"]),
        new(CommissionStatus.Provisioned, LanguageLocalizer.Instance["CommissionStatus_Provisioned"]),
        new(CommissionStatus.Validated, LanguageLocalizer.Instance["CommissionStatus_Validated"]),
        new(CommissionStatus.Paid, LanguageLocalizer.Instance["CommissionStatus_Paid"]),
        new(CommissionStatus.Reversed, LanguageLocalizer.Instance["CommissionStatus_Reversed"])
    ];
    [Reactive] public CommissionStatusOption? StatusFilter { get; set; }
    [Reactive] public DateTime? FromDate { get; set; }
    [Reactive] public DateTime? ToDate { get; set; }
    /// <summary>
    /// Both labels are empty when their filter is null.
    /// </summary>
    public string SellerFilterLabel => SellerFilter?.Label ?? string.Empty;
    public string StatusFilterLabel => StatusFilter?.Label ?? string.Empty;
    public string PeriodFilterLabel
    {
        get
        {
            // Formats with a dd/MM/yyyy pattern. With both bounds set it gives "start → end"; with
            // one bound it prefixes the localized "From" or "To"; with neither it is empty.
            var culture = LanguageLocalizer.Instance.Culture;
            var from = FromDate?.ToString("dd/MM/yyyy", culture);
            var to = ToDate?.ToString("dd/MM/yyyy", culture);
            return (from, to) switch
            {
                (null, null) => string.Empty,
                ({ }, { }) => from + " → " + to,
                ({ }, _) => LanguageLocalizer.Instance["From"] + " " + from,
                (_, var _) => LanguageLocalizer.Instance["To"] + " " + to
            };
        }
    }
    /// <summary>
    /// Each of the three filter kinds counts at most once, so the value ranges from 0 to 3.
    /// </summary>
    public int ActiveFilterCount =>
        (HasSellerFilter ? 1 : 0) + (HasStatusFilter ? 1 : 0) + (HasPeriodFilter ? 1 : 0);
    public bool HasActiveFilters => ActiveFilterCount > 0;
    /// <summary>
    /// These properties are computed and raise no notifications of their own. Every filter change
    /// must call this, or the filter labels and counters stay stale.
    /// </summary>
    private void RaiseFilterState()
    {
        foreach (var name in new[]
                     { nameof(ActiveFilterCount), nameof(HasActiveFilters), nameof(HasSellerFilter),
                       nameof(HasStatusFilter), nameof(HasPeriodFilter),
                       nameof(SellerFilterLabel), nameof(StatusFilterLabel), nameof(PeriodFilterLabel) })
            this.RaisePropertyChanged(name);
    }
    public ReactiveCommand<Unit, Unit> ApplyFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearSellerFilterCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearStatusFilterCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearPeriodFilterCommand { get; }

    /// <summary>
    /// Shown until the first UpdateTotalsAsync replaces them.
    /// </summary>
    [Reactive] public string ProvisionedTotalText { get; set; } = "0,00";
    [Reactive] public string ValidatedTotalText { get; set; } = "0,00";
    [Reactive] public string PaidTotalText { get; set; } = "0,00";

    // Changement du vendeur d'une commission — panneau latéral, motif obligatoire.
    [Reactive] public bool IsChangeSellerOpen { get; set; }
    [Reactive] public ObservableCollection<UserDto> Sellers { get; set; } = [];
    [Reactive] public UserDto? NewSeller { get; set; }
    [Reactive] public string ChangeSellerReason { get; set; } = string.Empty;
    [Reactive] public string ChangeSellerTitle { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<CommissionRow, Unit> ValidateCommand { get; }
    public ReactiveCommand<CommissionRow, Unit> MarkPaidCommand { get; }
    public ReactiveCommand<CommissionRow, Unit> OpenChangeSellerCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseChangeSellerCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmChangeSellerCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissErrorCommand { get; }

    private static ListColumnSet DeclareColumns() => new("Commissions", "Date", true,
        new ColumnOption("Property", "Property", true, true, true),
        new ColumnOption("Client", "Client", true, false, true),
        new ColumnOption("CommissionSeller", "CommissionSeller", true, false, false),
        new ColumnOption("CommissionBase", "CommissionBase", true, false, true),
        new ColumnOption("Rate", "Rate", true, false, true),
        new ColumnOption("Date", "Date", true, false, true),
        new ColumnOption("Status", "Status", true, false, true),
        new ColumnOption("Amount", "Amount", true, false, true));

    /// <summary>
    /// Page changes from the base class go through the same load path as filter changes.
    /// </summary>
    protected override Task LoadPageAsync() => LoadAsync();

    private async Task LoadSellersAsync()
    {
        try
        {
            // Every user the service returns becomes both a possible new seller and a filter
            // option.
            var vendeurs = await _users.GetAllUsers();
            Sellers = new ObservableCollection<UserDto>(vendeurs);
            // The options are "All" (null), "Unassigned" (the -1 sentinel), then one entry per
            // user by Id. On failure both lists keep their previous contents and the error is only
            // logged.
            SellerOptions = new ObservableCollection<CommissionSellerOption>(
                new[]
                {
                    new CommissionSellerOption(null, LanguageLocalizer.Instance["All"]),
                    new CommissionSellerOption(-1L, LanguageLocalizer.Instance["Unassigned"])
                }.Concat(vendeurs.Select(u => new CommissionSellerOption(u.Id, u.FullName))));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des vendeurs du filtre des commissions");
        }
    }

    /// <summary>
    /// A seller value of -1 sets UnassignedOnly and sends no SellerUserId. Null sends neither. Any
    /// other value, such as 42, sends SellerUserId 42 with UnassignedOnly false. From is cut to
    /// midnight, and To is moved to the last tick of its day, so commissions on the end date are
    /// included.
    /// </summary>
    private PagedCommissionRequestDto BuildRequest(int skipCount, int maxResultCount) => new()
    {
        SkipCount = skipCount,
        MaxResultCount = maxResultCount,
        SortKey = CurrentSort?.Key,
        SortDescending = CurrentSort?.IsDescending ?? false,
        UnassignedOnly = SellerFilter is { Value: -1L },
        SellerUserId = SellerFilter?.Value is null or -1L ? null : SellerFilter.Value,
        Status = StatusFilter?.Value,
        From = FromDate?.Date,
        To = ToDate?.Date.AddDays(1).AddTicks(-1)
    };

    private async Task LoadAsync()
    {
        // Clearing first removes an earlier banner. Loaded(true) sits in finally, so it runs after
        // both success and failure.
        ClearLoadError();
        try
        {
            Loaded(false);
            var page = await _commissions.GetPagedAsync(BuildRequest(PageSkipCount, PageSize));
            Commissions = new ObservableCollection<CommissionRow>(page.Items.Select(c => new CommissionRow(c)));
            HasCommissions = Commissions.Count > 0;
            // Uses the server's total count for paging and the received row count for the current
            // page.
            UpdatePagingTotals(page.TotalCount, Commissions.Count);
            // Totals run inside the same try. If they fail, the rows are already replaced but the
            // failure still shows as a load error.
            await UpdateTotalsAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des commissions");
            // The raw message goes to the transient error. The banner uses the message as a
            // localizer key.
            DisplayError(ex.Message, 2);
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            Loaded(true);
        }
    }

    private async Task UpdateTotalsAsync()
    {
        // A request for zero rows with the current filters, so the totals cover the whole filtered
        // scope, not only the visible page.
        var totals = await _commissions.GetTotalsByStatusAsync(BuildRequest(0, 0));
        ProvisionedTotalText = SumOf(totals, CommissionStatus.Provisioned);
        ValidatedTotalText = SumOf(totals, CommissionStatus.Validated);
        PaidTotalText = SumOf(totals, CommissionStatus.Paid);
    }

    /// <summary>
    /// A status absent from the dictionary counts as zero. Reversed commissions get no total.
    /// </summary>
    private static string SumOf(System.Collections.Generic.IReadOnlyDictionary<CommissionStatus, decimal> totals,
        CommissionStatus status) => Money.Exact(totals.GetValueOrDefault(status));

    // Validation — le serveur est l'arbitre ; l'UI affiche le résultat ou le motif du refus.
    private async Task ValidateAsync(CommissionRow row)
    {
        // Ignores a null parameter and rows whose document does not allow this action.
        if (row is null || !row.CanValidate) return;
        try
        {
            // AppException refusals are shown without being logged. Other exceptions are logged
            // with the commission Id and then shown.
            await _commissions.ValidateAsync(row.Dto.Id);
            await LoadAsync();
        }
        catch (AppException refus) { DisplayError(refus.Message, 8); }
        catch (Exception ex) { AppLog.Error(ex, "Validation de la commission {Id}", row.Dto.Id); DisplayError(ex.Message, 8); }
    }

    private async Task MarkPaidAsync(CommissionRow row)
    {
        if (row is null || !row.CanMarkPaid) return;
        try
        {
            await _commissions.MarkPaidAsync(row.Dto.Id);
            await LoadAsync();
        }
        catch (AppException refus) { DisplayError(refus.Message, 8); }
        catch (Exception ex) { AppLog.Error(ex, "Paiement de la commission {Id}", row.Dto.Id); DisplayError(ex.Message, 8); }
    }

    private void OpenChangeSeller(CommissionRow row)
    {
        if (row is null || !row.CanChangeSeller) return;
        _sellerChangeTarget = row;
        ChangeSellerTitle = row.PropertyLabel;
        // Preselects the current seller. An unassigned commission, or a seller missing from
        // Sellers, leaves this null, so the user must choose one.
        NewSeller = Sellers.FirstOrDefault(u => u.Id == row.Dto.SellerUserId);
        ChangeSellerReason = string.Empty;
        IsChangeSellerOpen = true;
    }

    private void CloseChangeSeller()
    {
        IsChangeSellerOpen = false;
        _sellerChangeTarget = null;
        NewSeller = null;
        ChangeSellerReason = string.Empty;
    }

    private async Task ConfirmChangeSellerAsync()
    {
        // Captures the target into a local so the rest of the method uses one row even if the
        // panel changes.
        if (_sellerChangeTarget is not { } row) return;
        // Both a new seller and a non-blank reason are required. The reason is trimmed before it
        // is sent.
        if (NewSeller is null || string.IsNullOrWhiteSpace(ChangeSellerReason))
        {
            DisplayError(LanguageLocalizer.Instance["CommissionSellerChangeNeedsReason"], 2);
            return;
        }
        try
        {
            await _commissions.ChangeSellerAsync(row.Dto.Id, NewSeller.Id, ChangeSellerReason.Trim());
            // The panel closes only after the server accepts the change. On a refusal it stays
            // open with its inputs kept.
            CloseChangeSeller();
            await LoadAsync();
        }
        catch (AppException refus) { DisplayError(refus.Message, 8); }
        catch (Exception ex) { AppLog.Error(ex, "Changement du vendeur de la commission {Id}", row.Dto.Id); DisplayError(ex.Message, 8); }
    }

    // Export CSV : relit le périmètre complet (jusqu'à 100 000 lignes) avec les filtres courants.
    private async Task ExportAsync()
    {
        try
        {
            // One request from offset 0 with the current filters and sort, ignoring the current
            // page. Rows beyond 100,000 are left out of the file.
            var page = await _commissions.GetPagedAsync(BuildRequest(0, 100000));
            await CsvExporter.ExportAsync("commissions",
                new[] { "Vendeur", "MotifChangement", "Bien", "Client", "Base", "Taux", "Montant", "Etat", "Creation", "Validation", "Paiement" },
                page.Items.Select(c => (System.Collections.Generic.IReadOnlyList<object?>)new object?[]
                {
                    c.SellerName, c.SellerChangeReason, c.PropertyLabel, c.ClientName, c.Base,
                    c.FixedAmount ?? c.Percent, c.Amount, c.Status, c.CreationTime, c.ValidatedAt, c.PaidAt
                }).ToList());
        }
        catch (Exception ex) { DisplayError(ex.Message, 2); }
    }
}
