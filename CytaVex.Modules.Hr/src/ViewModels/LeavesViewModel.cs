/*
 * Drives the leave page. LeaveRow wraps one leave record for display, deriving its period and day
 * texts, its status chip brushes, and whether it can still be decided or cancelled.
 * LeavesViewModel loads two lists on every refresh: all pending requests, sorted by start date and
 * not paged, then one page of the leaves within the shown month. Every command that changes data
 * ends by reloading both lists, so rows are rebuilt rather than patched.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Hr;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Hr.ViewModels;

/// <summary>One leave of the leave page: who, type, period, days, status and the decision input.</summary>
public sealed class LeaveRow : ReactiveObject
{
    public LeaveRow(LeaveDto dto)
    {
        Dto = dto;
        // Pending, and any status not listed, falls to the gold accent. The accent name is then
        // turned into a soft background key and a strong foreground key for the chip.
        var accent = dto.Status switch
        {
            LeaveStatus.Approved => "GreenBrush",
            LeaveStatus.Rejected => "RedBrush",
            LeaveStatus.Cancelled => "GrayBrush",
            _ => "GoldBrush",
        };
        StatusBgKey = ChipPalette.Soft(accent);
        StatusFgKey = ChipPalette.Strong(accent);
    }

    public LeaveDto Dto { get; }
    public string EmployeeName => Dto.EmployeeName;
    public string TypeName => Dto.TypeName;
    public string PeriodText => FrenchTypography.ShortDate(Dto.From) + " → " + FrenchTypography.ShortDate(Dto.To);
    /// <summary>
    /// At most one decimal is shown, so 2.5 days reads 2.5 and 3.0 reads 3.
    /// </summary>
    public string DaysText => Dto.Days.ToString("0.#");
    public string Note => Dto.Note ?? string.Empty;
    public bool IsOverBalance => Dto.IsOverBalance;
    /// <summary>
    /// The key is built from the enum name, so a pending leave looks up LeaveStatusPending.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[$"LeaveStatus{Dto.Status}"];
    public string StatusBgKey { get; }
    public string StatusFgKey { get; }
    public bool CanDecide => Dto.Status == LeaveStatus.Pending;

    /// <summary>A pending or approved leave that has not ended yet can still be cancelled.</summary>
    public bool CanCancel => Dto.Status is LeaveStatus.Pending or LeaveStatus.Approved && Dto.To.Date >= DateTime.Today;

    /// <summary>Reason of the decision, typed inline before approving or rejecting.</summary>
    [Reactive] public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// Leave page: the requests awaiting a decision, then the leaves of the month shown, with the
/// "request" and "record" panels.
/// </summary>
public class LeavesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ILeaveService _leaves;

    protected override IReadOnlyCollection<string> WatchedEntities => ["Leave"];

    public LeavesViewModel(ILeaveService leaves, IScreen? screen = null)
    {
        _leaves = leaves;
        HostScreen = screen!;

        // The row commands take the row they act on as their parameter, so a view can bind them
        // per row.
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        PreviousMonthCommand = ReactiveCommand.CreateFromTask(() => MoveMonthAsync(-1));
        NextMonthCommand = ReactiveCommand.CreateFromTask(() => MoveMonthAsync(1));
        RequestCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync(false));
        RecordCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync(true));
        ApproveCommand = ReactiveCommand.CreateFromTask<LeaveRow>(row => DecideAsync(row, true));
        RejectCommand = ReactiveCommand.CreateFromTask<LeaveRow>(row => DecideAsync(row, false));
        CancelCommand = ReactiveCommand.CreateFromTask<LeaveRow>(CancelAsync);

        Columns = new ListColumnSet("Leaves", null, true,
            new ColumnOption("Employee", "Employee", true, false, true),
            new ColumnOption("Type", "Type", true, false, true),
            new ColumnOption("Period", "Period", true, false, true),
            new ColumnOption("Days", "Days", true, false, true),
            new ColumnOption("Note", "Note", true, false, false),
            new ColumnOption("Status", "Status", true, false, true));
        BeginLoading();
    }

    public IScreen HostScreen { get; }
    public string UrlPathSegment => "leaves";

    /// <summary>First day of the month shown.</summary>
    [Reactive] public DateTime Month { get; private set; } = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    /// <summary>
    /// Shows the month name and year in the localizer's culture. It depends on Month, so LoadAsync
    /// raises its change notice by hand.
    /// </summary>
    public string MonthText => Month.ToString("MMMM yyyy", LanguageLocalizer.Instance.Culture);

    [Reactive] public ObservableCollection<LeaveRow> Pending { get; private set; } = [];
    [Reactive] public ObservableCollection<LeaveRow> Rows { get; private set; } = [];
    /// <summary>
    /// These are computed from the collections and raise no notice themselves; LoadAsync raises
    /// them in its finally block.
    /// </summary>
    public bool HasPending => Pending.Count > 0;
    public bool HasRows => Rows.Count > 0;
    public bool HasAnyResult => HasPending || HasRows;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> NextMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> RequestCommand { get; }
    public ReactiveCommand<Unit, Unit> RecordCommand { get; }
    public ReactiveCommand<LeaveRow, Unit> ApproveCommand { get; }
    public ReactiveCommand<LeaveRow, Unit> RejectCommand { get; }
    public ReactiveCommand<LeaveRow, Unit> CancelCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    protected override Task LoadPageAsync() => LoadAsync();

    /// <summary>
    /// Clears the previous error, then loads the pending requests and then the page. The finally
    /// block always notifies the derived flags and ends the loading state, so a failure still
    /// leaves the page showing its error.
    /// </summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            Loaded(false);
            var pending = await _leaves.GetLeavesAsync(status: LeaveStatus.Pending);
            // Pending requests come from every month and are not paged; they are ordered by start
            // date.
            Pending = new ObservableCollection<LeaveRow>(pending.OrderBy(l => l.From).Select(l => new LeaveRow(l)));

            // The window runs from the first of the shown month to the day before the next month's
            // first, so a 30-day month gives To on the 30th. Paging and sort come from the base
            // list state.
            var page = await _leaves.GetPagedAsync(new PagedLeavesRequestDto
            {
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                From = Month,
                To = Month.AddMonths(1).AddDays(-1),
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending ?? false
            });
            Rows = new ObservableCollection<LeaveRow>(page.Items.Select(l => new LeaveRow(l)));
            // The server total and this page's row count feed the base paging state.
            UpdatePagingTotals(page.TotalCount, Rows.Count);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des congés");
            // The exception message is used as a localization key.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            foreach (var name in new[] { nameof(HasPending), nameof(HasRows), nameof(HasAnyResult), nameof(MonthText) })
                this.RaisePropertyChanged(name);
            Loaded(true);
        }
    }

    /// <summary>
    /// Resets to the first page before reloading, since the old page number may not exist in the
    /// new month.
    /// </summary>
    private async Task MoveMonthAsync(int months)
    {
        Month = Month.AddMonths(months);
        CurrentPage = 1;
        await LoadAsync();
    }

    /// <summary>
    /// false opens the request panel and true the record panel. The lists reload once the awaited
    /// panel call returns, whatever it returned.
    /// </summary>
    private async Task OpenPanelAsync(bool isRecord)
    {
        var panel = (AddLeaveViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddLeaveViewModel), new LeavePanelContext(isRecord))!;
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddLeaveViewModel>(panel);
        await LoadAsync();
    }

    private async Task DecideAsync(LeaveRow? row, bool approved)
    {
        // A null row, or a leave that is no longer pending, is ignored, so a stale button does
        // nothing.
        if (row is null || !row.CanDecide) return;
        try
        {
            // A blank reason is sent as null; any other reason is trimmed first.
            await _leaves.DecideAsync(row.Dto.Id, approved, string.IsNullOrWhiteSpace(row.Reason) ? null : row.Reason.Trim());
            await LoadAsync();
        }
        catch (Exception ex)
        {
            // Errors go through DisplayError rather than the load error area, and the lists are
            // left as they were.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task CancelAsync(LeaveRow? row)
    {
        // Only pending or approved leaves ending today or later get past this check.
        if (row is null || !row.CanCancel) return;
        try
        {
            await _leaves.CancelAsync(row.Dto.Id);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
