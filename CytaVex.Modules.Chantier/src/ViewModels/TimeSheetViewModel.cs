/*
 * Drives a weekly timesheet grid for one construction site. Users pick a site, move between weeks,
 * cycle each cell's day fraction, copy the previous week and lock or unlock the week. Every change
 * of site or week, and every successful edit, ends in LoadAsync. LoadAsync is the one place that
 * rebuilds headers, rows, totals and lock state from the service's week data. A version counter
 * lets only the newest load apply its result. Failures are reported through DisplayError instead
 * of being thrown.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Formatting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

public class TimeSheetViewModel : ViewModelBase, IRoutableViewModel
{
    private readonly ITimeSheetService _timeSheets;
    private readonly IConstructionAppService _construction;
    /// <summary>
    /// Incremented at the start of each load. A load whose number is no longer current drops its
    /// result, so a slow earlier request cannot overwrite a newer site or week.
    /// </summary>
    private int _loadVersion;

    public TimeSheetViewModel(
        ITimeSheetService timeSheets,
        IConstructionAppService construction,
        IScreen? screen = null)
    {
        _timeSheets = timeSheets;
        _construction = construction;
        HostScreen = screen!;
        // Backs up to the Monday of the current week. For Sunday (0), (0 + 6) % 7 = 6 days back.
        // For Wednesday (3), (9) % 7 = 2 days back. Monday gives 0.
        WeekStart = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        PreviousWeekCommand = ReactiveCommand.CreateFromTask(() => MoveAsync(-7));
        NextWeekCommand = ReactiveCommand.CreateFromTask(() => MoveAsync(7));
        CycleCommand = ReactiveCommand.CreateFromTask<TimeCell>(CycleAsync);
        CopyCommand = ReactiveCommand.CreateFromTask(CopyAsync);
        ToggleLockCommand = ReactiveCommand.CreateFromTask(ToggleLockAsync);

        // This also fires once at subscription while SelectedSite is still null, and LoadAsync
        // returns early then. The first real load happens when InitializeAsync sets the first
        // site.
        this.WhenAnyValue(x => x.SelectedSite)
            .Subscribe(site =>
            {
                // La navigation : choisir un chantier recharge la feuille.
                _ = LoadAsync();
            });

        // Not awaited. Its own try/catch reports failures.
        _ = InitializeAsync();
    }

    public IScreen HostScreen { get; }

    /// <summary>
    /// A new random five-character segment is produced on every read.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    // --- Sélection ---

    [Reactive]
    public bool IsLoaded { get; set; }

    [Reactive]
    public List<SiteOption> Sites { get; set; } = [];

    [Reactive]
    public SiteOption? SelectedSite { get; set; }

    /// <summary>
    /// Computed without its own notification. LoadAsync raises the change explicitly once a load
    /// completes.
    /// </summary>
    public bool HasSite => SelectedSite is not null;

    // --- Semaine ---

    [Reactive]
    public DateTime WeekStart { get; set; }

    [Reactive]
    public string WeekText { get; set; } = string.Empty;

    /// <summary>En-têtes des sept colonnes (jour abrégé et quantième).</summary>
    [Reactive]
    public List<string> DayHeaders { get; set; } = [];

    // --- Feuille ---

    [Reactive]
    public List<TimeRow> Rows { get; set; } = [];

    public bool HasRows => Rows.Count > 0;

    [Reactive]
    public string TotalText { get; set; } = string.Empty;

    [Reactive]
    public bool IsLocked { get; set; }

    [Reactive]
    public string LockedText { get; set; } = string.Empty;

    /// <summary>Motif ajouté à la saisie d'une case sur semaine déjà verrouillée.</summary>
    [Reactive]
    public string AdjustReason { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> PreviousWeekCommand { get; }

    public ReactiveCommand<Unit, Unit> NextWeekCommand { get; }

    public ReactiveCommand<TimeCell, Unit> CycleCommand { get; }

    /// <summary>Copie la semaine précédente dans celle-ci.</summary>
    public ReactiveCommand<Unit, Unit> CopyCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleLockCommand { get; }

    // ------------------------------------------------------------------ //

    private async Task InitializeAsync()
    {
        try
        {
            var sites = await _construction.GetAllProgressAsync();
            // Only progress rows with a carrier become options. They are sorted by site name and
            // the first one is selected, which starts the first load.
            Sites = sites.Where(row => row.Carrier != null)
                .Select(row => new SiteOption(row.Carrier!.Value, row.SiteName))
                .OrderBy(option => option.Name)
                .ToList();
            SelectedSite = Sites.FirstOrDefault();
            IsLoaded = true;
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des chantiers du pointage");
            // The exception message is used as a localization key.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task MoveAsync(int days)
    {
        // LoadAsync reads WeekStart, so it must be shifted before the load starts.
        WeekStart = WeekStart.AddDays(days);
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var site = SelectedSite;
        if (site is null) return;
        // Captured before the await so the result can be checked against later loads.
        var version = ++_loadVersion;
        ClearLoadError();

        try
        {
            var week = await _timeSheets.GetWeekAsync(site.Carrier, WeekStart);
            // A newer load started meanwhile, so this result is stale and is discarded.
            if (version != _loadVersion) return;
            // Adopts the week start the service returned, which may differ from the requested
            // date.
            WeekStart = week.WeekStart;
            WeekText = string.Format(
                LanguageLocalizer.Instance["TimeWeekFormat"],
                FrenchTypography.ShortDate(week.WeekStart),
                FrenchTypography.ShortDate(week.WeekStart.AddDays(6)));

            // One header per day from the week start, as an abbreviated French day name followed
            // by the two-digit day of the month.
            DayHeaders = Enumerable.Range(0, 7)
                .Select(day =>
                {
                    var date = week.WeekStart.AddDays(day);
                    return date.ToString("ddd dd", FrenchTypography.French);
                })
                .ToList();

            Rows = week.Rows.Select(dto => new TimeRow(dto)).ToList();
            TotalText = string.Format(
                LanguageLocalizer.Instance["TimeTotalFormat"],
                week.TotalDays.ToString("0.#", FrenchTypography.French),
                Money.Format(week.TotalCost));
            IsLocked = week.IsLocked;
            LockedText = week.IsLocked
                ? string.Format(LanguageLocalizer.Instance["TimeLockedFormat"], week.LockedBy)
                : string.Empty;

            // These properties are computed, so the view only learns of their new values through
            // these explicit notifications.
            this.RaisePropertyChanged(nameof(HasRows));
            this.RaisePropertyChanged(nameof(HasSite));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement du pointage");
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
            // The error is shown both as a general error and as the load error state that
            // ClearLoadError resets on the next load.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>Le clic parcourt le cycle journée / demi-journée / vide.</summary>
    private async Task CycleAsync(TimeCell? cell)
    {
        if (cell is null || SelectedSite is null) return;

        // Blocked cells are never sent to the service. Their explanatory tip is shown instead.
        if (cell.IsBlocked)
        {
            DisplayError(cell.ElsewhereTip);
            return;
        }

        // Cycles 0 → 0.5 → 1 → 0. Any other stored value, such as 0.25, also resets to 0.
        var next = cell.Fraction switch
        {
            decimal f when f == 0m => 0.5m,
            0.5m => 1m,
            _ => 0m
        };

        try
        {
            // A reason is sent only while the week is locked. When unlocked, null is passed
            // regardless of AdjustReason.
            await _timeSheets.SetAsync(
                SelectedSite.Carrier,
                cell.EmployeeId,
                WeekStart.AddDays(cell.DayIndex),
                next,
                reason: IsLocked ? AdjustReason : null);
            // Reloads so the grid and totals show what the service stored rather than the locally
            // computed value.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task CopyAsync()
    {
        if (SelectedSite is null) return;

        try
        {
            // The reload runs first, so the notice about skipped cells appears over the refreshed
            // grid.
            var (copied, skipped) = await _timeSheets.CopyPreviousWeekAsync(SelectedSite.Carrier, WeekStart);
            await LoadAsync();

            if (skipped > 0)
            {
                DisplayError(string.Format(
                    LanguageLocalizer.Instance["TimeCopySkippedFormat"], copied, skipped));
            }
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task ToggleLockAsync()
    {
        try
        {
            // Follows the lock state from the last load. Only the week start is passed, with no
            // site.
            if (IsLocked)
            {
                await _timeSheets.UnlockWeekAsync(WeekStart);
            }
            else
            {
                await _timeSheets.LockWeekAsync(WeekStart);
            }

            // Cleared after each toggle so an earlier reason is not silently reused for later
            // edits on a locked week.
            AdjustReason = string.Empty;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
