/*
 * Backs an agenda calendar with day, week, month and list modes. The Anchor date and ViewMode
 * together pick the visible date range. Navigation, view-switch and dialog commands change them
 * and then call RefreshAgendas. RefreshAgendas queries the service for that range, keeps the
 * sorted result in _loaded, and hands off to ApplyFilters to fill the displayed collections. The
 * configured day hours are clamped on construction, and edits to them are throttled and written
 * back to the application settings.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Agenda;
using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Modules.Agenda.Models;
using CytaVex.Modules.Agenda.Services;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace CytaVex.Modules.Agenda.ViewModels;

public partial class AgendasListViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly IAgendaAppService _agendaAppService;
    private readonly IUserAppService _users;
    /// <summary>
    /// Holds every agenda fetched for the current range, sorted by BeginTime, before any filter is
    /// applied; RefreshAgendas replaces it on each query.
    /// </summary>
    private List<AgendaModel> _loaded = new();

    public string UrlPathSegment { get; }
    public IScreen HostScreen { get; }

    public AgendasListViewModel(IAgendaAppService agendaAppService, IUserAppService users, IScreen hostScreen)
    {
        ViewMode = AgendaViewMode.Week;
        FromToRangeText = string.Empty;
        DayRows = new ObservableCollection<DayHourRow>();
        MonthCells = new ObservableCollection<MonthDayCell>();
        // Index i maps to day (i + 1) % 7, so i = 0 is Monday and i = 6 wraps to Sunday, giving
        // Monday-first names that line up with the Monday-start month grid.
        WeekDayNames = Enumerable.Range(0, 7)
            .Select(i => LanguageLocalizer.Instance.Culture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)((i + 1) % 7)))
            .ToList();
        Agents = new List<UserDto>();
        AgendaTypes = Enum.GetValues<AgendaType>();

        _agendaAppService = agendaAppService;
        _users = users;
        HostScreen = hostScreen;
        Agendas = new ObservableCollection<AgendaModel>();
        
        Anchor = DateTime.Today;
        // The week view therefore starts on today's weekday; if today is a Wednesday, WeekStart
        // yields Wednesday-to-Tuesday weeks.
        FirstDayOfWeek = DateTime.Today.DayOfWeek;
        var s = AppSettingsManager.Instance.Settings;
        // Start hour is kept in 0..22 so that at least one hour remains before 24; a stored start
        // 23 and end 5 become start 22 and end 23.
        DayStartHour = Math.Clamp(s.AgendaDayStartHour, 0, 22);
        DayEndHour = Math.Clamp(s.AgendaDayEndHour, DayStartHour + 1, 24);

        SetViewCommand = ReactiveCommand.CreateFromTask<object?>(SetViewAsync);
        PreviousCommand = ReactiveCommand.CreateFromTask(() => MoveAsync(-1));
        NextCommand = ReactiveCommand.CreateFromTask(() => MoveAsync(1));
        TodayCommand = ReactiveCommand.CreateFromTask(() => GoToAsync(DateTime.Today));
        OpenDayCommand = ReactiveCommand.CreateFromTask<MonthDayCell>(cell => OpenDayAsync(cell?.Date));
        RefreshCommand = ReactiveCommand.CreateFromTask(() => RefreshAgendas());
        ApplyFiltersCommand = ReactiveCommand.Create(ApplyFilters);
        ResetFiltersCommand = ReactiveCommand.Create(() =>
        {
            TypeFilter = null;
            AgentFilter = null;
            CarrierFilter = null;
            ApplyFilters();
        });
        SetStatusCommand = ReactiveCommand.CreateFromTask<object?>(SetStatusAsync);

        // day click
        this.WhenAnyValue(x => x.SelectedMonthCell).Where(cell => cell != null)
            .ObserveOn(RxApp.MainThreadScheduler).Subscribe(cell =>
            {
                // Resetting to null lets the same cell be picked again, and the Where above drops
                // the null this reset emits.
                SelectedMonthCell = null;
                OpenDayAsync(cell!.Date);
            });

        // hours
        this.WhenAnyValue(x => x.DayStartHour, x => x.DayEndHour).Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(400)).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => SaveHoursAsync());

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        try
        {
            // If the user list fails, the error is shown and Agents keeps its previous value, but
            // the agenda refresh below still runs.
            Agents = await _users.GetAllUsers();
        }
        catch (Exception e)
        {
            DisplayError(e.Message);
        }
        
        await RefreshAgendas();
    }

    [Reactive] public AgendaViewMode ViewMode { get; set; }
    /// <summary>
    /// These flags are computed from ViewMode and raise no change notification of their own, so
    /// RaiseViewChanged must be called after every ViewMode change.
    /// </summary>
    public bool IsDayView => ViewMode == AgendaViewMode.Day;
    public bool IsWeekView => ViewMode == AgendaViewMode.Week;
    public bool IsMonthView => ViewMode == AgendaViewMode.Month;
    public bool IsListView => ViewMode == AgendaViewMode.List;
    public bool IsHourView => ViewMode is AgendaViewMode.Day or AgendaViewMode.Week;

    /* View State */

    [Reactive] public DateTime Anchor { get; set; }
    [Reactive] public DateTime CurrentWeek { get; set; }
    [Reactive] public DayOfWeek FirstDayOfWeek { get; set; }
    [Reactive] public string FromToRangeText { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<DayHourRow> DayRows { get; set; }
    
    [Reactive] public int DayStartHour { get; set; }
    [Reactive] public int DayEndHour { get; set; }
    public TimeSpan BeginOfDay => TimeSpan.FromHours(DayStartHour);
    public TimeSpan EndOfDay => TimeSpan.FromHours(DayEndHour);

    [Reactive] public ObservableCollection<MonthDayCell> MonthCells { get; set; }
    [Reactive] public MonthDayCell SelectedMonthCell { get; set; }
    public IEnumerable<string> WeekDayNames { get; }

    /* Filters */

    [Reactive] public AgendaType? TypeFilter { get; set; }
    [Reactive] public UserDto AgentFilter { get; set; } = null!;
    [Reactive] public CarrierRef? CarrierFilter { get; set; }
    [Reactive] public List<UserDto> Agents { get; set; }
    public IEnumerable<AgendaType> AgendaTypes { get; }
    [Reactive] public int ActiveFilterCount { get; set; }

    /* List */

    [Reactive] public ObservableCollection<AgendaModel> Agendas { get; set; }
    [Reactive] public AgendaModel SelectedAgenda { get; set; } = null!;
    public bool HasAgendas => Agendas.Count > 0;

    /// <summary>
    /// Ranges are half-open, with the end excluded. List mode falls into the default branch and
    /// therefore covers the whole month of Anchor, like month view.
    /// </summary>
    private (DateTime Start, DateTime End) VisibleRange()
        => ViewMode switch
        {
            AgendaViewMode.Day => (Anchor.Date, Anchor.Date.AddDays(1)),
            AgendaViewMode.Week => (WeekStart(Anchor), WeekStart(Anchor).AddDays(7)),
            _ => (new DateTime(Anchor.Year, Anchor.Month, 1), new DateTime(Anchor.Year, Anchor.Month, 1).AddMonths(1))
        };

    /// <summary>
    /// Steps back (dow - FirstDayOfWeek + 7) % 7 days; with FirstDayOfWeek Wednesday (3) and a
    /// Monday (1) this is 5 days back to the previous Wednesday, and 0 when the day already
    /// matches.
    /// </summary>
    private DateTime WeekStart(DateTime day) =>
        day.Date.AddDays(-(((int)day.DayOfWeek - (int)FirstDayOfWeek + 7) % 7));

    /// <summary>
    /// Re-query the datasource for the visible range, then apply the active filters.
    /// </summary>
    private async Task RefreshAgendas()
    {
        Loaded(false);
        try
        {
            var (start, end) = VisibleRange();
            // The month view asks for the whole six-week Monday-start grid that BuildMonth draws.
            // This lets the grid show agendas on the leading and trailing days.
            var gridStart = start.AddDays(-(((int)start.DayOfWeek - 1 + 7) % 7));
            var (s, e) = IsMonthView ? (gridStart, gridStart.AddDays(42)) : (start, end);
            var dtos = await _agendaAppService.GetAgendasByDateRange(s, e);
            // Sorting here gives every later grouping and hour bucket its agendas in chronological
            // order.
            _loaded = dtos.Select(AgendaModel.From).OrderBy(a => a.BeginTime).ToList();
            CurrentWeek = WeekStart(Anchor);
            ApplyFilters();
            // The header text uses the visible range, not the widened 42-day query window of month
            // view.
            SetRangeText(start, end);
        }
        catch (Exception e)
        {
            DisplayError(e.Message);
        }
        finally
        {
            // Runs in finally so the loading state is cleared even when the query throws.
            Loaded();
        }
    }

    private void BuildDay(List<AgendaModel> rows)
    {
        // Rows run from the earlier of DayStartHour and the first agenda's hour to the later of
        // DayEndHour - 1 and the last agenda's hour. With hours 8–18 and agendas at 6 and 20 this
        // gives rows 6..20; DayEndHour itself is exclusive.
        var start = Math.Min(DayStartHour, rows.Count == 0 ? DayStartHour : rows.Min(a => a.BeginTime.Hour));
        var end = Math.Max(DayEndHour - 1, rows.Count == 0 ? DayEndHour - 1 : rows.Max(a => a.BeginTime.Hour));
        DayRows = new(Enumerable.Range(start, end - start + 1)
            .Select(hour => new DayHourRow(hour, rows.Where(a => a.BeginTime.Hour == hour).ToList())));
    }

    private void BuildMonth(List<AgendaModel> rows)
    {
        var first = new DateTime(Anchor.Year, Anchor.Month, 1);
        // Backs up to the Monday on or before the 1st: a month starting on Sunday (0) gives (0 - 1
        // + 7) % 7 = 6 days back. Unlike WeekStart, this ignores FirstDayOfWeek.
        var gridStart = first.AddDays(-(((int)first.DayOfWeek - 1 + 7) % 7));
        // Agendas are keyed only by the date of BeginTime, so an agenda spanning several days
        // appears only in its first day's cell.
        var byDay = rows.GroupBy(a => a.BeginTime.Date).ToDictionary(g => g.Key, g => (IReadOnlyList<AgendaModel>)g.ToList());
        MonthCells = new ObservableCollection<MonthDayCell>(Enumerable.Range(0, 42).Select(i =>
        {
            var d = gridStart.AddDays(i);
            // 42 cells cover six full weeks, enough for any month; the flag marks whether a cell
            // lies inside the anchor month.
            return new MonthDayCell(d, d.Month == first.Month, byDay.TryGetValue(d, out var list) ? list : Array.Empty<AgendaModel>());
        }));
    }



    private void SetRangeText(DateTime start, DateTime end)
    {
        var culture = LanguageLocalizer.Instance.Culture;
        FromToRangeText = ViewMode switch
        {
            AgendaViewMode.Day => start.ToString("dddd dd MMMM yyyy", culture),
            AgendaViewMode.Week => $"{start.ToString("dd MMM", culture)} – {end.AddDays(-1).ToString("dd MMM yyyy", culture)}",
            _ => start.ToString("MMMM yyyy", culture)
        };
    }
    
    public ReactiveCommand<object?, Unit> SetViewCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousCommand { get; }
    public ReactiveCommand<Unit, Unit> NextCommand { get; }
    public ReactiveCommand<Unit, Unit> TodayCommand { get; }
    public ReactiveCommand<MonthDayCell, Unit> OpenDayCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> ApplyFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<object?, Unit> SetStatusCommand { get; }
    
    private async Task SetViewAsync(object? mode)
    {
        // The parameter is parsed from its string form, such as "Month"; an unparseable value or
        // the already-active mode returns without a refresh.
        if (!Enum.TryParse(mode?.ToString(), out AgendaViewMode view)) return;
        if (view == ViewMode) return;
        ViewMode = view;
        RaiseViewChanged();
        await RefreshAgendas();
    }

    private void RaiseViewChanged()
    {
        this.RaisePropertyChanged(nameof(IsDayView));
        this.RaisePropertyChanged(nameof(IsWeekView));
        this.RaisePropertyChanged(nameof(IsMonthView));
        this.RaisePropertyChanged(nameof(IsListView));
        this.RaisePropertyChanged(nameof(IsHourView));
    }

    /// <summary>
    /// Negative steps move backward. List mode moves by months like month view; AddMonths clamps
    /// the day, so the 31st moves to the 30th in a 30-day month.
    /// </summary>
    private Task MoveAsync(int steps)
    {
        var target = ViewMode switch
        {
            AgendaViewMode.Day => Anchor.AddDays(steps),
            AgendaViewMode.Week => Anchor.AddDays(7 * steps),
            _ => Anchor.AddMonths(steps)
        };
        return GoToAsync(target);
    }

    private async Task GoToAsync(DateTime day)
    {
        // Time of day is dropped so range arithmetic starts at midnight.
        Anchor = day.Date;
        await RefreshAgendas();
    }

    private async Task OpenDayAsync(DateTime? day)
    {
        if (day == null) return;
        Anchor = day.Value;
        ViewMode = AgendaViewMode.Day;
        RaiseViewChanged();
        await RefreshAgendas();
    }

    private async Task SaveHoursAsync()
    {
        // If end is not after start, end is forced to start + 1 (at most 24), for example start 22
        // and end 20 become end 23. This assignment is itself observed and triggers one more
        // throttled save.
        if (DayEndHour <= DayStartHour) DayEndHour = Math.Min(24, DayStartHour + 1);
        this.RaisePropertyChanged(nameof(BeginOfDay));
        this.RaisePropertyChanged(nameof(EndOfDay));
        // Only day view rebuilds its hour rows here, from the currently displayed (filtered)
        // agendas rather than from _loaded.
        if (IsDayView) BuildDay(Agendas.ToList());

        var settings = AppSettingsManager.Instance;
        settings.Settings.AgendaDayStartHour = DayStartHour;
        settings.Settings.AgendaDayEndHour = DayEndHour;
        // The in-memory settings are already changed at this point even if writing them fails.
        try { await settings.SaveSettings(); } catch (Exception e) { DisplayError(e.Message); }
    }

    private async Task SetStatusAsync(object? parameter)
    {
        // Expects exactly two '|'-separated parts, a Guid and an AgendaStatus name; anything else
        // is ignored.
        var parts = parameter?.ToString()?.Split('|');
        if (parts is not { Length: 2 } || !Guid.TryParse(parts[0], out var id)
            || !Enum.TryParse(parts[1], out AgendaStatus status)) return;
        // Only agendas in the displayed collection can be updated, and the row is patched in place
        // with the status the service returns instead of reloading the range.
        var row = Agendas.FirstOrDefault(a => a.Id == id);
        if (row is null) return;
        try
        {
            var updated = await _agendaAppService.SetStatusAsync(id, status);
            row.RefreshStatus(updated.Status);
            AgendaEvents.PublishOutcome(updated);
        }
        catch (Exception e)
        {
            // The exception message is used as a localization key.
            DisplayError(LanguageLocalizer.Instance[e.Message]);
        }
    }

    #region Commands

    /// <summary>
    /// Each read of this property builds a new command. The refresh runs after the sliding panel's
    /// task completes, so changes made there show up in the calendar.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddAgendaCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask(async () =>
            {
                var viewModel = (AddEditAgendaViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditAgendaViewModel));
                await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditAgendaViewModel>(viewModel);
                await RefreshAgendas();
            });
        }
    }

    public ReactiveCommand<AgendaModel, Unit> EditAgendaCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask<AgendaModel>(async agenda =>
            {
                // The full DTO is fetched by id, not built from the list row, before it is passed
                // to the editor.
                var dto = await _agendaAppService.GetAgendaById(agenda.Id);
                var viewModel = (AddEditAgendaViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditAgendaViewModel), dto);
                await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditAgendaViewModel>(viewModel);
                await RefreshAgendas();
            });
        }
    }
    
    public ReactiveCommand<AgendaModel, Unit> OpenAgendaViewCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask<AgendaModel>(async agenda =>
            {
                // Without the view permission the command returns silently and nothing opens.
                if (!PermissionConverter.CheckPermission("Permissions.Agendas.Agendas.View")) return;

                var viewModel = (AgendaViewModel)ApplicationServiceProvider.CreateInstance(typeof(AgendaViewModel), agenda);
                await SlidingContentService.Instance.OpenSlidingContentAsync<AgendaViewModel>(viewModel);
                await RefreshAgendas();
            });
        }
    }

    public ReactiveCommand<AgendaModel, Unit> DeleteAgendaCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask<AgendaModel>(async (AgendaModel agenda) =>
            {
                // Deletion and the cancellation event are handed to the confirmation as its action
                // rather than run here.
                var confirmation = new ConfirmationViewModel(async () =>
                {
                    await _agendaAppService.DeleteAsync(agenda.Id);
                    AgendaEvents.PublishCancelled(agenda.Id, agenda.ClientId, agenda.BeginTime, agenda.DisplayTitle);
                }, LanguageLocalizer.Instance["AreYouSureYouWantToDelete"], ConfirmationNature.DeleteItem);

                var dialog = new ConfirmationWindow { DataContext = confirmation };
                // Outside a classic desktop lifetime no dialog is shown, and a null dialog result
                // also skips the refresh.
                if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime
                        desktop ||
                    await dialog.ShowDialog<ConfirmationViewModel>(desktop.MainWindow) == null) return;

                await RefreshAgendas();
            });
        }
    }

    #endregion
}
