/*
 * Fetches the whole supplier due schedule, settled dues included, together with the aged balances
 * on each LoadAsync, and keeps the rows in _all. ApplyFilter then filters and pages those rows in
 * memory into Dues. Filter and paging changes rerun only ApplyFilter, without calling the service
 * again, and search text waits 250 ms before filtering. The create, pay and open-supplier commands
 * reload the list after their sliding panel or detail view returns.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>Liste des échéances fournisseur à régler — module Achats (MVVM).</summary>
public class SupplierDuesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ISupplierDueAppService _dues;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// One-slot semaphore that OpenPayAsync tries without waiting, so a click while a pay panel is
    /// open is dropped instead of queued.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// Unfiltered rows from the last successful load, and the only source ApplyFilter reads; it
    /// stays empty until the first load finishes.
    /// </summary>
    private List<SupplierDueRow> _all = [];

    [Reactive] public ObservableCollection<SupplierDueRow> Dues { get; set; } = [];
    [Reactive] public bool HasDues { get; set; }
    [Reactive] public ObservableCollection<SupplierAgedRow> AgedRows { get; set; } = [];

    /// <summary>
    /// Computed without its own change notification, so LoadAsync raises it by hand after replacing
    /// AgedRows.
    /// </summary>
    public bool HasAgedRows => AgedRows.Count > 0;

    [Reactive] public string OpenTotalText { get; set; } = Money.Exact(0);
    [Reactive] public string OverdueTotalText { get; set; } = Money.Exact(0);
    [Reactive] public string SearchText { get; set; } = string.Empty;
    [Reactive] public bool ShowSettled { get; set; }
    /// <summary>
    /// The first option has a null value, which ApplyFilter treats as no aging restriction.
    /// </summary>
    public List<AgingOption> AgingOptions { get; } = new()
    {
        new AgingOption(null, LanguageLocalizer.Instance["All"]),
        new AgingOption(DueAging.Upcoming, LanguageLocalizer.Instance["DueAgingUpcoming"]),
        new AgingOption(DueAging.DueSoon, LanguageLocalizer.Instance["DueAgingDueSoon"]),
        new AgingOption(DueAging.Overdue, LanguageLocalizer.Instance["DueAgingOverdue"])
    };
    [Reactive] public AgingOption? AgingFilter { get; set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> NewAdHocDueCommand { get; }
    public ReactiveCommand<SupplierDueRow, Unit> StartPayCommand { get; }
    public ReactiveCommand<SupplierDueRow, Unit> OpenSupplierCommand { get; }

    public IScreen HostScreen { get; }
    /// <summary>
    /// Every read returns five characters of a new GUID, so the value differs on each access.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    public SupplierDuesViewModel(ISupplierDueAppService dues, IEntityUi entityUi, IScreen? screen = null)
    {
        _dues = dues;
        _entityUi = entityUi;
        // The null-forgiving operator stores a null screen as is, so HostScreen may be null.
        HostScreen = screen!;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        NewAdHocDueCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var vm = (AdHocDueViewModel)ApplicationServiceProvider.CreateInstance(typeof(AdHocDueViewModel));
            // The list is reloaded only when the panel returns a non-null result.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AdHocDueViewModel>(vm, toFocusFirstControl: true) is not null)
            {
                await LoadAsync();
            }
        });
        StartPayCommand = ReactiveCommand.CreateFromTask<SupplierDueRow>(OpenPayAsync);
        OpenSupplierCommand = ReactiveCommand.CreateFromTask<SupplierDueRow>(async row =>
        {
            // A null row, or a UI that cannot open suppliers, ends the command without reloading.
            if (row == null || !_entityUi.CanOpen("supplier")) return;
            await _entityUi.OpenDetailAsync(new EntityRef("supplier", row.Dto.SupplierId));
            await LoadAsync();
        });

        // Filtres immédiats ; le texte attend une courte pause pour éviter un filtrage répété
        // pendant la frappe.
        this.WhenAnyValue(x => x.AgingFilter, x => x.ShowSettled)
            .Skip(1)
            .Subscribe(_ => ApplyFilter());
        // Skip(1) drops the value emitted on subscription, so construction does not trigger
        // filtering. Throttle emits off the UI thread, hence ObserveOn before ApplyFilter replaces
        // bound collections.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplyFilter());

        CurrentPage = 1;
        BeginLoading();
    }

    protected override Task OnLoadAsync() => LoadAsync();
    /// <summary>
    /// A page change only re-slices _all and makes no service call.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        ApplyFilter();
        return Task.CompletedTask;
    }

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            // IsLoaded is set back to true after the try/catch, on success and on failure alike.
            IsLoaded = false;

            // Settled dues are fetched as well, so toggling ShowSettled never needs a new fetch.
            var result = await _dues.GetScheduleAsync(supplierId: null, includeSettled: true);
            _all = result.Dues.Select(d => new SupplierDueRow(d)).ToList();
            OpenTotalText = Money.Exact(result.OpenTotal);
            OverdueTotalText = Money.Exact(result.OverdueTotal);

            var aged = await _dues.GetAgedBalanceAsync();
            AgedRows = new ObservableCollection<SupplierAgedRow>(aged.Select(r => new SupplierAgedRow(r)));
            this.RaisePropertyChanged(nameof(HasAgedRows));

            ApplyFilter();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement de l'échéancier fournisseurs");
            await ShowAlertAsync(ex.Message);
            // The exception message serves both as raw alert text and as a localization key for
            // the inline error.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        IsLoaded = true;
    }

    private void ApplyFilter()
    {
        // The trimmed query is matched, case-insensitively in the current culture, against
        // supplier name, label or order number. An empty query keeps every row.
        var q = SearchText?.Trim() ?? string.Empty;
        var filtered = _all
            .Where(r => ShowSettled || r.Dto.Aging != DueAging.Settled)
            .Where(r => AgingFilter?.Value is not { } aging || r.Dto.Aging == aging)
            .Where(r => q.Length == 0
                        || r.SupplierName.Contains(q, StringComparison.CurrentCultureIgnoreCase)
                        || r.Label.Contains(q, StringComparison.CurrentCultureIgnoreCase)
                        || r.OrderNumber.Contains(q, StringComparison.CurrentCultureIgnoreCase))
            .ToList();
        // Repli en première page quand le filtre réduit le résultat : sinon la page s'affiche vide
        // sous le panneau de pagination jusqu'à un clic sur « Actualiser ».
        if (CurrentPage > 1 && PageSkipCount >= filtered.Count) CurrentPage = 1;
        var pageRows = filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        Dues = new ObservableCollection<SupplierDueRow>(pageRows);
        // Depends on the whole filtered count, so it stays true when the current page itself holds
        // no rows.
        HasDues = filtered.Count > 0;
        UpdatePagingTotals(filtered.Count, pageRows.Count);
    }

    private async Task OpenPayAsync(SupplierDueRow row)
    {
        if (row == null || !row.CanOpen) return;
        // Garde : un second clic ne doit pas ouvrir deux fenêtres de paiement.
        if (!await _navigationLock.WaitAsync(0)) return;

        try
        {
            var vm = (PayDueViewModel)ApplicationServiceProvider.CreateInstance(typeof(PayDueViewModel), row.Dto);
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<PayDueViewModel>(vm, toFocusFirstControl: true);
            // A null result means the panel closed with no outcome, so nothing reloads, and
            // finally still releases the lock.
            if (result is null)
            {
                return;
            }
            // A suspended payment is reported and the list is still reloaded.
            if (result.WasSuspended)
            {
                await ShowAlertAsync(LanguageLocalizer.Instance["PaySuspended"]);
            }
            await LoadAsync();
        }
        finally
        {
            // Reached on every path after the semaphore was taken, including the early return and
            // exceptions from the panel or reload.
            _navigationLock.Release();
        }
    }
}
