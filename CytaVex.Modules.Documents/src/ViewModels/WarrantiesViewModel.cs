using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Files;
using CytaVex.Helpers;
using CytaVex.Modules.Documents.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Unit = System.Reactive.Unit;

namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>
/// Reads the cross-contractor warranty registry through <see cref="IWarrantyRegistryService"/>:
/// every reception's warranty periods, each joined to the name of the carrier it is held against, with
/// its status; filter by kind, carrier, scope, expiry year and status, search, sort, paginated, CSV export.
/// </summary>
public class WarrantiesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IWarrantyRegistryService _warranties;
    private readonly ICarrierRegistry _carriers;
    private readonly IFilesService _files;
    // Search is the free-text query; kind / carrier / scope / year / status are pickers, each with its
    // own select-all option.
    private List<WarrantyRow> _all = [];
    [Reactive]
    public string? Search { get; set; } = string.Empty;
    [Reactive]
    public bool IsSortOpen { get; set; }
    [Reactive]
    public WarrantySort Sort { get; set; }
    [Reactive]
    public ObservableCollection<WarrantyFilterOption> KindFilters { get; set; } = [];
    [Reactive]
    public WarrantyFilterOption? SelectedKindFilter { get; set; }
    [Reactive]
    public ObservableCollection<WarrantyFilterOption> CarrierFilters { get; set; } = [];
    [Reactive]
    public WarrantyFilterOption? SelectedCarrierFilter { get; set; }
    [Reactive]
    public ObservableCollection<WarrantyFilterOption> ScopeFilters { get; set; } = [];
    [Reactive]
    public WarrantyFilterOption? SelectedScopeFilter { get; set; }
    [Reactive]
    public ObservableCollection<WarrantyFilterOption> YearFilters { get; set; } = [];
    [Reactive]
    public WarrantyFilterOption? SelectedYearFilter { get; set; }
    public List<WarrantyFilterOption> StatusFilters { get; }
    [Reactive]
    public WarrantyFilterOption? SelectedStatusFilter { get; set; }
    /// <summary>
    /// Counts pickers set to something other than their select-all row, whose Value is null. Raised
    /// by hand from the filter subscription because it has no [Reactive] backing of its own.
    /// </summary>
    public int ActiveFilterCount =>
        (SelectedKindFilter?.Value is null ? 0 : 1)
        + (SelectedCarrierFilter?.Value is null ? 0 : 1)
        + (SelectedScopeFilter?.Value is null ? 0 : 1)
        + (SelectedYearFilter?.Value is null ? 0 : 1)
        + (SelectedStatusFilter?.Value is null ? 0 : 1);
    [Reactive]
    public ObservableCollection<WarrantyRow> Warranties { get; set; } = [];
    [Reactive]
    public string? SummaryText { get; set; } = string.Empty;
    [Reactive]
    public string? ErrorMessage { get; set; } = string.Empty;

    /// <summary>True when the last load failed.</summary>
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    /// <summary>Whether the current page has any rows (the list's empty-state gate).</summary>
    public bool HasWarranties => Warranties.Count > 0;
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<string, Unit> SortCommand { get; }
    public ReactiveCommand<WarrantyRow, Unit> OpenCommand { get; }
    public ReactiveCommand<WarrantyRow, Unit> OpenPvCommand { get; }
    public ReactiveCommand<WarrantyRow, Unit> OpenArchiveCommand { get; }

    /// <summary>
    /// Builds the page: the warranty periods of the <b>cross-contractor registry</b>
    /// (<see cref="IWarrantyRegistryService"/>) joined to the carrier each is held against;
    /// <see cref="RefreshCommand"/> reloads it.
    /// </summary>
    public WarrantiesViewModel(
        IWarrantyRegistryService warranties, ICarrierRegistry carriers, IFilesService files,
        IScreen? screen = null)
    {
        _warranties = warranties;
        _carriers = carriers;
        _files = files;
        HostScreen = screen;

        StatusFilters = BuildStatusFilters();
        // Status options are fixed, not derived from data, so index 0 is always the select-all
        // row; the other pickers stay empty until the first load.
        SelectedStatusFilter = StatusFilters[0];
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        OpenCommand = ReactiveCommand.CreateFromTask<WarrantyRow>(OpenAsync);
        SortCommand = ReactiveCommand.Create<string>(name =>
        {
            // The command parameter must be the exact name of a WarrantySort member; any other
            // string makes Enum.Parse throw.
            Sort = Enum.Parse<WarrantySort>(name);
            IsSortOpen = false;
            // Changing the order also returns to page 1 so the user sees the top of the newly
            // ordered list.
            CurrentPage = 1;
            Slice();
        });
        ResetFiltersCommand = ReactiveCommand.Create(() =>
        {
            SelectedKindFilter = KindFilters.FirstOrDefault();
            SelectedCarrierFilter = CarrierFilters.FirstOrDefault();
            SelectedScopeFilter = ScopeFilters.FirstOrDefault();
            SelectedYearFilter = YearFilters.FirstOrDefault();
            // Status is reset by index because its list is never rebuilt; the other pickers use
            // FirstOrDefault since they are empty before the first load.
            SelectedStatusFilter = StatusFilters[0];
        });
        OpenPvCommand = ReactiveCommand.CreateFromTask<WarrantyRow>(OpenPvAsync);
        OpenArchiveCommand = ReactiveCommand.Create<WarrantyRow>(row =>
        {
            // The archive is opened only when the row reports that it has one; a null row is
            // ignored.
            if (row?.HasArchive == true) UrlUtils.OpenUrl(row.Dto.ArchivePath);
        });
        // Any filter → back to page 1. WhenAnyValue on the free-text AND the five pickers: the filter
        // runs over the loaded list directly rather than refetching.
        this.WhenAnyValue(x => x.Search, x => x.SelectedKindFilter, x => x.SelectedCarrierFilter,
                x => x.SelectedScopeFilter, x => x.SelectedYearFilter, x => x.SelectedStatusFilter)
            .Throttle(TimeSpan.FromMilliseconds(150)).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(ActiveFilterCount));
                // Any filter or search change returns to page 1, since the previous page number
                // refers to a different result set.
                CurrentPage = 1;
                Slice();
            });
        BeginLoading();
    }

    /// <summary>
    /// Both the initial BeginLoading call and RefreshCommand go through LoadAsync, which reloads
    /// the whole register.
    /// </summary>
    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>The screen hosting this page, if any.</summary>
    public IScreen? HostScreen { get; }

    /// <summary>Unique segment for the nav/cache key.</summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    // Paging re-slices the already loaded list; nothing is refetched.
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private static List<WarrantyFilterOption> BuildStatusFilters()
    {
        LanguageLocalizer loc = LanguageLocalizer.Instance;
        return
        [
            new WarrantyFilterOption(null, loc["All"]),
            new WarrantyFilterOption("Active", loc["WarrantyActive"]),
            new WarrantyFilterOption("Expiring60", loc["WarrantyExpiring60"]),
            new WarrantyFilterOption("Expiring30", loc["WarrantyExpiring30"]),
            new WarrantyFilterOption("Expired", loc["WarrantyExpired"])
        ];
    }

    /// <summary>All pickers and the search box, intersected; the search is case-insensitive over the
    /// carrier's name, the scope and the reception number.</summary>
    private List<WarrantyRow> Filtered() =>
        _all.Where(row =>
                (SelectedKindFilter?.Value is not { } kind || row.Dto.Kind.ToString() == kind)
                && (SelectedCarrierFilter?.Value is not { } carrier || row.CarrierName == carrier)
                && (SelectedScopeFilter?.Value is not { } scope || row.ScopeText == scope)
                && (SelectedYearFilter?.Value is not { } year || row.Dto.Until.Year.ToString() == year)
                && (SelectedStatusFilter?.Value is not { } status || MatchesStatus(row, status))
                && (string.IsNullOrWhiteSpace(Search)
                    || row.CarrierName.Contains(Search.Trim(), StringComparison.CurrentCultureIgnoreCase)
                    || row.ScopeText.Contains(Search.Trim(), StringComparison.CurrentCultureIgnoreCase)
                    || row.ReceptionNumber.Contains(Search.Trim(), StringComparison.CurrentCultureIgnoreCase)))
            .ToList();

    /// <summary>
    /// Expiring rows must also be active, so an expired warranty never counts as expiring. Unknown
    /// status values match everything rather than hiding every row.
    /// </summary>
    private static bool MatchesStatus(WarrantyRow row, string status) => status switch
    {
        "Active" => row.Dto.IsActive,
        "Expiring60" => row.Dto.IsActive && row.Dto.ExpiresWithin60Days,
        "Expiring30" => row.Dto.IsActive && row.Dto.ExpiresWithin30Days,
        "Expired" => !row.Dto.IsActive,
        _ => true
    };

    /// <summary>
    /// Secondary ordering by expiry keeps rows of the same carrier or kind in date order. The
    /// default branch sorts by soonest expiry first.
    /// </summary>
    private List<WarrantyRow> Sorted(List<WarrantyRow> rows) => Sort switch
    {
        WarrantySort.ExpiryDescending => rows.OrderByDescending(row => row.Dto.Until).ToList(),
        WarrantySort.CarrierAscending => rows.OrderBy(row => row.CarrierName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(row => row.Dto.Until).ToList(),
        WarrantySort.KindAscending => rows.OrderBy(row => row.KindLabel, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(row => row.Dto.Until).ToList(),
        WarrantySort.StartDescending => rows.OrderByDescending(row => row.Dto.From).ToList(),
        _ => rows.OrderBy(row => row.Dto.Until).ToList()
    };

    private async Task ExportAsync() => await CsvExporter.ExportAsync(
        "garanties",
        ["Porteur", "Garantie", "Perimetre", "Du", "Au", "Acte", "Statut"],
        Sorted(Filtered()).Select(row => new object[]
        {
            row.CarrierName, row.KindLabel, row.ScopeText,
            row.Dto.From.ToString("dd/MM/yyyy"), row.Dto.Until.ToString("dd/MM/yyyy"),
            row.ReceptionNumber, row.StatusLabel
        }).ToList());

    /// <summary>Loads the register (receptions → their carrier names → one flat list) and publishes
    /// the first page. A failure is logged and shown as the page's error.</summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            // Cleared before the fetch so a successful reload removes an earlier error message.
            ErrorMessage = string.Empty;
            var registry = await _warranties.GetAsync(null);
            IReadOnlyDictionary<CarrierRef, string> names =
                await _carriers.NamesAsync(registry.Where(w => w.Carrier.HasValue).Select(w => w.Carrier).Distinct().Cast<CarrierRef>().ToList());
            _all = registry.Select(warranty => new WarrantyRow(warranty,
                warranty.Carrier is { } carrier && names.TryGetValue(carrier, out string? name) ? name : "—")).ToList();
            BuildFilterOptions();
            int active = _all.Count(row => row.Dto.IsActive);
            // Every loaded row is either active or expired, so the second count is the total minus
            // the active ones. For example, 12 rows with 9 active read as 9 active and 3 expired.
            SummaryText = $"{Plural.Sentence(active, "WarrantyActiveOne", "WarrantyActiveMany")} · {Plural.Sentence(_all.Count - active, "WarrantyExpiredOne", "WarrantyExpiredMany")}";
            Slice();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Loading the warranty register failed");
            // The exception message is used as a localization key, so only messages that match a
            // key come out translated.
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
            DisplayLoadError(LanguageLocalizer.Instance[exception.Message]);
        }

        // Raised after both the success and failure paths, because HasError is derived from
        // ErrorMessage and has no notification of its own.
        this.RaisePropertyChanged(nameof(HasError));
    }

    /// <summary>Derives the kind, carrier, scope and year picker options from the loaded register; each
    /// rebuild keeps the current selection when it still exists.</summary>
    private void BuildFilterOptions()
    {
        LanguageLocalizer loc = LanguageLocalizer.Instance;
        Rebuild(SelectedKindFilter,
            _all.Select(row => row.Dto.Kind).Distinct().OrderBy(kind => kind)
                .Select(kind => new WarrantyFilterOption(kind.ToString(), loc[kind.ToString()])),
            list => KindFilters = list, option => SelectedKindFilter = option);
        Rebuild(SelectedCarrierFilter,
            _all.Select(row => row.CarrierName).Distinct().OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                .Select(name => new WarrantyFilterOption(name, name)),
            list => CarrierFilters = list, option => SelectedCarrierFilter = option);
        Rebuild(SelectedScopeFilter,
            _all.Where(row => row.HasScope).Select(row => row.ScopeText).Distinct()
                .OrderBy(scope => scope, StringComparer.CurrentCultureIgnoreCase)
                .Select(scope => new WarrantyFilterOption(scope, scope)),
            list => ScopeFilters = list, option => SelectedScopeFilter = option);
        Rebuild(SelectedYearFilter,
            _all.Select(row => row.Dto.Until.Year).Distinct().OrderBy(year => year)
                .Select(year => new WarrantyFilterOption(year.ToString(), year.ToString())),
            list => YearFilters = list, option => SelectedYearFilter = option);
    }

    /// <summary>Rebuilds one picker's options (prepend the select-all row, keep the previous selection if
    /// it still exists) as a fresh collection.</summary>
    private static void Rebuild(WarrantyFilterOption? selected, IEnumerable<WarrantyFilterOption> options,
        Action<ObservableCollection<WarrantyFilterOption>> publish, Action<WarrantyFilterOption> restore)
    {
        string? chosen = selected?.Value;
        ObservableCollection<WarrantyFilterOption> list = new()
        {
            new WarrantyFilterOption(null, LanguageLocalizer.Instance["All"])
        };
        foreach (WarrantyFilterOption option in options) list.Add(option);
        // The list is published before the selection is restored so the picker already holds the
        // restored option when SelectedXFilter changes.
        publish(list);
        // Options are matched by Value, not by reference, because every rebuild creates new option
        // objects; a selection whose value vanished after a reload falls back to the select-all
        // row at index 0.
        restore(list.FirstOrDefault(option => option.Value == chosen) ?? list[0]);
    }

    /// <summary>Filters and sorts the loaded list by the chosen order, pages it (back to page 1 if a
    /// refresh/filter left the current page empty), publishes the window and the list's empty-state flag.</summary>
    private void Slice()
    {
        List<WarrantyRow> sorted = Sorted(Filtered());
        // A refresh or narrower filter can shrink the list below the current page's start; without
        // this reset the user would see an empty page while earlier pages still hold rows. Page 1
        // is exempt so an empty result stays on page 1 with zero rows.
        if (CurrentPage > 1 && PageSkipCount >= sorted.Count) CurrentPage = 1;
        List<WarrantyRow> page = sorted.Skip(PageSkipCount).Take(PageSize).ToList();
        Warranties = new ObservableCollection<WarrantyRow>(page);
        UpdatePagingTotals(sorted.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasWarranties));
    }

    private async Task OpenAsync(WarrantyRow row)
    {
        WarrantyOverviewViewModel overview = (WarrantyOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(WarrantyOverviewViewModel), new WarrantyOverviewContext(row.Dto, row.CarrierName));
        await SlidingContentService.Instance.OpenSlidingContentAsync<WarrantyOverviewViewModel>(
            overview);
    }

    private async Task OpenPvAsync(WarrantyRow? row)
    {
        // Does nothing when the row has no handover report file; an alert appears only when a file
        // id exists but the file cannot be opened.
        if (row?.Dto.PvFileId is not { } id) return;
        if (!await _files.OpenFileById(id))
            await ViewModelBase.ShowAlertAsync(LanguageLocalizer.Instance["WarrantyPvUnavailable"]);
    }
}
