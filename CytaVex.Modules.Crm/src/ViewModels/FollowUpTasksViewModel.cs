/*
 * Loads follow-up tasks from the interaction service, wraps each in a row, then filters and pages
 * them in memory for a daily work queue. LoadAsync fetches the scoped list into _allTasks, and
 * ApplyFilters narrows it into _filtered and slices the current page into Tasks. Every action that
 * changes data (complete, snooze, edit, delete, generated reminders) calls a service and then
 * reloads. A version counter discards results from loads that have been overtaken. A one-slot
 * semaphore stops a second editor or overview panel from opening while one is already open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Authorization;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// All the team's follow-ups: a rep's working queue for the day.
/// Scoped to "mine" (assigned to me) or "everyone" — a manager oversees
/// what the whole team owes.
/// </summary>
public class FollowUpTasksViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IPartyInteractionAppService _interactions;
    private readonly IPaymentReminderService _reminders;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// One-slot semaphore that OpenEditorAsync and OpenAsync take with a zero timeout, so a second
    /// click while a panel is open is dropped rather than queued.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// Every row from the last accepted load, before any filter; LoadAsync replaces the list as a
    /// whole rather than editing it.
    /// </summary>
    private List<FollowUpTaskRow> _allTasks = new();
    /// <summary>
    /// Filter result across all pages; selection counting, select-all, bulk completion and export
    /// use this list, not only the visible page.
    /// </summary>
    private List<FollowUpTaskRow> _filtered = new();
    /// <summary>
    /// Bumped at the start of each LoadAsync; a load publishes its rows only if its number is still
    /// the latest when the service answers.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// A follow-up's default clock time. Snoozing is day-grained, so the
    /// rescheduled date gets this working hour instead of midnight.
    /// </summary>
    private static readonly TimeSpan DefaultFollowUpTime = new(9, 0, 0);

    public FollowUpTasksViewModel(
        IPartyInteractionAppService interactions,
        IPaymentReminderService reminders,
        IEntityUi entityUi,
        IScreen? screen = null)
    {
        _interactions = interactions;
        _reminders = reminders;
        _entityUi = entityUi;

        // Stays null when the caller passes no screen.
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        GenerateRemindersCommand = ReactiveCommand.CreateFromTask(GenerateRemindersAsync);
        WhatsAppCommand = ReactiveCommand.CreateFromTask<FollowUpTaskRow>(row => MessageAsync(row, whatsApp: true));
        SmsCommand = ReactiveCommand.CreateFromTask<FollowUpTaskRow>(row => MessageAsync(row, whatsApp: false));
        CompleteCommand = ReactiveCommand.CreateFromTask<FollowUpTaskRow>(CompleteAsync);
        CompleteSelectedCommand = ReactiveCommand.CreateFromTask(CompleteSelectedAsync);
        OpenCommand = ReactiveCommand.CreateFromTask<FollowUpTaskRow>(OpenAsync);
        OpenPartyCommand = ReactiveCommand.CreateFromTask<FollowUpTaskRow>(OpenPartyAsync);
        NewFollowUpCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync());
        EditCommand = ReactiveCommand.CreateFromTask<FollowUpTaskRow>(OpenEditorAsync);
        DeleteCommand = ReactiveCommand.CreateFromTask<FollowUpTaskRow>(DeleteAsync);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        // Clearing MineOnly reloads from the service only if it was true; the four filter changes
        // collapse into one throttled ApplyFilters pass.
        ResetFiltersCommand = ReactiveCommand.Create(() =>
        {
            SearchText = string.Empty;
            PriorityFilter = null;
            SourceFilter = null;
            StateFilter = null;
            MineOnly = false;
        });

        // Skip(1) drops the value emitted on subscription, so construction does not start a load;
        // the task is discarded because LoadAsync catches its own errors.
        this.WhenAnyValue(x => x.MineOnly).Skip(1).Subscribe(__ => { _ = LoadAsync(); });
        // Typing "acme" quickly gives one filter pass 200 ms after the last keystroke; ObserveOn
        // is needed because Throttle emits off the UI thread and ApplyFilters replaces bound
        // collections.
        this.WhenAnyValue(x => x.SearchText, x => x.PriorityFilter, x => x.SourceFilter, x => x.StateFilter)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(200))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplyFilters());
        // Select-all applies to the whole filtered set, including rows on other pages.
        this.WhenAnyValue(x => x.IsAllSelected).Skip(1).Subscribe(SetAllSelected);

        BeginLoading();
    }

    public IScreen HostScreen { get; }

    /// <summary>
    /// Takes the first five characters of a new GUID on every read, so two reads give different
    /// segments.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    [Reactive] public ObservableCollection<FollowUpTaskRow> Tasks { get; set; } = new();
    [Reactive] public bool HasTasks { get; set; }
    [Reactive] public int OverdueCount { get; set; }
    [Reactive] public bool IsAllSelected { get; set; }
    [Reactive] public int SelectedCount { get; set; }
    public bool HasSelection => SelectedCount > 0;

    public string SelectedCountText =>
        Plural.Format(SelectedCount, "FollowUpSelectedOne", "FollowUpSelectedMany");

    private void RecountSelection()
    {
        // HasSelection and SelectedCountText are computed from SelectedCount, so their change
        // notifications are raised by hand here.
        SelectedCount = _filtered.Count(t => t.IsSelected);
        this.RaisePropertyChanged(nameof(HasSelection));
        this.RaisePropertyChanged(nameof(SelectedCountText));
    }

    private void SetAllSelected(bool selected)
    {
        foreach (var task in _filtered)
        {
            // Rows that cannot be completed are cleared even when selecting all, so bulk
            // completion only ever sees eligible rows.
            task.IsSelected = selected && task.CanComplete;
        }

        RecountSelection();
    }

    /// <summary>
    /// Confirm a batch completion before acting on the selection.
    /// Overridable so tests can bypass the modal.
    /// </summary>
    protected virtual Task<bool> AskBeforeCompletingAsync(string question) =>
        ConfirmedAction.AskAsync(question, LanguageLocalizer.Instance["MarkDone"]);

    private async Task CompleteSelectedAsync()
    {
        // CanComplete is checked again because a row's state can change after it was ticked.
        var selected = _filtered.Where(t => t.IsSelected && t.CanComplete).ToList();
        if (selected.Count == 0)
        {
            return;
        }

        var loc = LanguageLocalizer.Instance;
        var question = Plural.Sentence(selected.Count, "FollowUpBulkCompleteOne", "FollowUpBulkCompleteMany");
        if (!await AskBeforeCompletingAsync(question))
        {
            return;
        }

        var done = 0;
        var failed = 0;

        // Completes one at a time, and a failure does not stop the rest: with 5 selected and 1
        // throwing, done is 4, failed is 1, and the summary gains a "· 1 failed" suffix.
        foreach (var task in selected)
        {
            try
            {
                await _interactions.CompleteFollowUpAsync(task.Dto.InteractionId);
                done++;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "Completing follow-up {Id} failed", task.Dto.InteractionId);
                failed++;
            }
        }

        var summary = Plural.Format(done, "FollowUpCompletedOne", "FollowUpCompletedMany");
        BulkSummary = failed == 0
            ? summary
            : $"{summary} · {failed} {loc["BulkFailed"]}";

        // The reload below builds fresh, unselected rows, so clearing the flag here keeps the
        // select-all box in line with them.
        IsAllSelected = false;
        await LoadAsync();
    }

    [Reactive] public string BulkSummary { get; set; } = string.Empty;

    /// <summary>True: only follow-ups assigned to me. False: the whole team.</summary>
    [Reactive] public bool MineOnly { get; set; }
    [Reactive] public string? StateFilter { get; set; }
    public IEnumerable<string?> States { get; } = [null, "FollowUpStateOpen", "FollowUpStateOverdue", "FollowUpStateDone"];
    [Reactive] public string? SearchText { get; set; } = string.Empty;
    [Reactive] public FollowUpPriority? PriorityFilter { get; set; }
    public IEnumerable<string?> Sources { get; } =
        [null, "FollowUpSourceRental", "FollowUpSourceFinancing", "FollowUpSourceCrm"];
    [Reactive] public string? SourceFilter { get; set; }
    public IEnumerable<FollowUpPriority> Priorities { get; } = Enum.GetValues<FollowUpPriority>();
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> GenerateRemindersCommand { get; }
    [Reactive] public string ReminderSummary { get; set; } = string.Empty;
    public bool HasReminderSummary => !string.IsNullOrEmpty(ReminderSummary);

    private async Task GenerateRemindersAsync()
    {
        try
        {
            var result = await _reminders.GenerateAsync();
            var loc = LanguageLocalizer.Instance;
            // No overdue clients gives a single message; otherwise the summary shows created and
            // already-open reminder counts, e.g. "3 created, 2 already open".
            ReminderSummary = result.ClientsOverdue == 0
                ? loc["NoOverdueInstalments"]
                : $"{result.Created} {loc["RemindersCreated"]}, {result.AlreadyOpen} {loc["RemindersAlreadyOpen"]}";
            this.RaisePropertyChanged(nameof(HasReminderSummary));

            // Reloads only when new reminders were created, since only those add follow-ups.
            if (result.Created > 0)
            {
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            // A failure is shown in the summary line instead of the error display used by other
            // actions.
            ReminderSummary = ex.Message;
            this.RaisePropertyChanged(nameof(HasReminderSummary));
        }
    }
    public ReactiveCommand<FollowUpTaskRow, Unit> WhatsAppCommand { get; }
    public ReactiveCommand<FollowUpTaskRow, Unit> SmsCommand { get; }

    private async Task MessageAsync(FollowUpTaskRow? row, bool whatsApp)
    {
        // Rows that report they cannot be messaged are ignored.
        if (row is null || !row.CanMessage)
        {
            return;
        }

        try
        {
            // A null composed message becomes empty, so the link still opens, with no text.
            var message = await _reminders.ComposeForClientAsync(row.Dto.PartyId) ?? string.Empty;
            var url = whatsApp
                ? ReminderMessage.WhatsAppLink(row.Phone, message)
                : ReminderMessage.SmsLink(row.Phone, message);
            CytaVex.Helpers.UrlUtils.OpenUrl(url);
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }
    public ReactiveCommand<FollowUpTaskRow, Unit> CompleteCommand { get; }
    public ReactiveCommand<Unit, Unit> CompleteSelectedCommand { get; }
    public ReactiveCommand<FollowUpTaskRow, Unit> OpenCommand { get; }
    public ReactiveCommand<FollowUpTaskRow, Unit> OpenPartyCommand { get; }
    public ReactiveCommand<Unit, Unit> NewFollowUpCommand { get; }
    public ReactiveCommand<FollowUpTaskRow, Unit> EditCommand { get; }
    public ReactiveCommand<FollowUpTaskRow, Unit> DeleteCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }

    protected override async Task OnLoadAsync()
    {
        await LoadAsync();
    }

    protected override Task LoadPageAsync()
    {
        ApplyFilters();
        return Task.CompletedTask;
    }

    private async Task LoadAsync()
    {
        // Taken before the await, so a later load that starts while this one is waiting gets a
        // higher number.
        var version = Interlocked.Increment(ref _loadVersion);
        ClearLoadError();
        try
        {
            // Completed items are included so the Done state filter has rows to show; MineOnly
            // limits the query to the session user's assignments.
            var results = await _interactions.GetFollowUpsAsync(new FollowUpQueryDto
            {
                DueBefore = null,
                AssignedToUserId = MineOnly ? AppSession.UserId : null,
                IncludeCompleted = true
            });
            // A newer load has started since this one; its results take precedence.
            if (version != Volatile.Read(ref _loadVersion))
            {
                return;
            }
            _allTasks = results.ConvertAll(r =>
            {
                var row = new FollowUpTaskRow(r);
                // Each row gets its own snooze command that captures the row; the day count
                // arrives as an untyped command parameter and goes through Convert.ToInt32, so 3
                // or "3" both give 3 days.
                row.SnoozeCommand = ReactiveCommand.CreateFromTask<object>(
                    days => SnoozeAsync(row, Convert.ToInt32(days)));
                // Keeps the selection count live as rows are ticked; Skip(1) ignores the value
                // emitted on subscription.
                row.WhenAnyValue(t => t.IsSelected).Skip(1).Subscribe(_ => RecountSelection());
                return row;
            });

            // Counted over every loaded result, so the overdue badge ignores the active filters.
            OverdueCount = results.Count(r => r.IsOverdue);
            IsAllSelected = false;
            ApplyFilters();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
            // The exception message doubles as a localization key for the load-error text.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private void ApplyFilters()
    {
        IEnumerable<FollowUpTaskRow> filtered = _allTasks;

        // Trimmed first, so a search of only spaces applies no text filter.
        var text = SearchText?.Trim();
        if (!string.IsNullOrEmpty(text))
        {
            // Matches on party name or note, case-insensitive in the current culture; null values
            // count as empty.
            filtered = filtered.Where(t =>
                (t.PartyName ?? string.Empty).Contains(text, StringComparison.CurrentCultureIgnoreCase)
                || (t.Note ?? string.Empty).Contains(text, StringComparison.CurrentCultureIgnoreCase));
        }

        if (PriorityFilter is { } priority)
        {
            filtered = filtered.Where(t => t.Dto.Priority == priority);
        }

        // A null or unknown state key leaves the list unfiltered.
        filtered = StateFilter switch
        {
            "FollowUpStateOpen" => filtered.Where(t => !t.IsCompleted),
            "FollowUpStateOverdue" => filtered.Where(t => t.IsOverdue),
            "FollowUpStateDone" => filtered.Where(t => t.IsCompleted),
            _ => filtered
        };

        if (SourceFilter == "FollowUpSourceRental")
        {
            filtered = filtered.Where(t => t.IsRentalSource);
        }
        else if (SourceFilter == "FollowUpSourceFinancing")
        {
            filtered = filtered.Where(t => t.IsFinancingSource);
        }
        else if (SourceFilter == "FollowUpSourceCrm")
        {
            // CRM-sourced means neither rental nor financing.
            filtered = filtered.Where(t => !t.IsRentalSource && !t.IsFinancingSource);
        }

        _filtered = filtered.ToList();
        // When a narrower filter leaves the current page past the end, e.g. a skip count of 40
        // with only 15 rows left, paging returns to page 1 instead of showing an empty page.
        if (CurrentPage > 1 && PageSkipCount >= _filtered.Count)
        {
            CurrentPage = 1;
        }

        var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        // A new collection is assigned on each pass rather than the old one being edited.
        Tasks = new ObservableCollection<FollowUpTaskRow>(page);
        HasTasks = _filtered.Count > 0;
        UpdatePagingTotals(_filtered.Count, page.Count);
        RecountSelection();
    }

    /// <summary>
    /// Exports the filtered, scoped work queue through the standard CSV export.
    /// </summary>
    private async Task ExportAsync()
    {
        try
        {
            // Exports every filtered row across all pages; non-recurring rows get a blank
            // recurrence column.
            await CsvExporter.ExportAsync(
                "follow-ups",
                [
                    "Party",
                    "Type",
                    "State",
                    "Due",
                    "Priority",
                    "Recurrence",
                    "Responsible",
                    "Note"
                ],
                _filtered.Select(t => new object?[]
                {
                    t.PartyName,
                    t.PartyLabel,
                    t.StateLabel,
                    t.Dto.DueDate,
                    t.PriorityLabel,
                    t.IsRecurring ? t.RecurrenceLabel : string.Empty,
                    t.ResponsibleName,
                    t.Note
                }).ToList());
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Postpones a follow-up from the daily queue — a rep decides in one
    /// click, no detour through the full essentials form.
    /// </summary>
    private async Task SnoozeAsync(FollowUpTaskRow? row, int days)
    {
        // Uses the completion guard, so rows that cannot be completed cannot be snoozed either.
        if (row is null || !row.CanComplete)
        {
            return;
        }

        try
        {
            // Today's local date plus the day count, at the default hour: snoozing 2 days on a
            // Monday gives Wednesday 09:00.
            await _interactions.RescheduleFollowUpAsync(
                row.Dto.InteractionId,
                DateTime.Now.Date.AddDays(days).Add(DefaultFollowUpTime));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private async Task CompleteAsync(FollowUpTaskRow? row)
    {
        if (row is null || !row.CanComplete)
        {
            return;
        }

        try
        {
            await _interactions.CompleteFollowUpAsync(row.Dto.InteractionId);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private async Task OpenEditorAsync(FollowUpTaskRow? row = null)
    {
        // With no row the editor opens for a new follow-up; an existing row must allow editing.
        if (row is not null && !row.CanEdit)
        {
            return;
        }

        // A zero timeout returns false at once when a panel already holds the lock.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }
        try
        {
            var vm = (AddEditFollowUpViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditFollowUpViewModel), new FollowUpEditorContext(row?.Dto));
            // Reloads only when the panel returns the editor view model; any other result skips
            // the reload.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditFollowUpViewModel>(
                    vm) is not AddEditFollowUpViewModel)
            {
                return;
            }

            await LoadAsync();
        }
        finally
        {
            // Released in finally, so an exception while creating or showing the panel does not
            // leave the lock held.
            _navigationLock.Release();
        }
    }

    private async Task DeleteAsync(FollowUpTaskRow? row)
    {
        if (row is null)
        {
            return;
        }

        // The cancel call is handed to the confirmation helper as a callback; the list reloads
        // only when the helper reports true.
        if (await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["FollowUpDeleteConfirmFormat"], row.PartyName),
                () => _interactions.CancelFollowUpAsync(row.Dto.InteractionId)))
        {
            await LoadAsync();
        }
    }

    /// <summary>
    /// Opens the shared follow-up maintenance page.
    /// </summary>
    private async Task OpenAsync(FollowUpTaskRow? row)
    {
        if (row is null)
        {
            return;
        }

        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }
        try
        {
            var vm = (FollowUpOverviewViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(FollowUpOverviewViewModel), new FollowUpOverviewContext(row.Dto));
            // Reloads once the overview closes, whatever it returns, since follow-ups may have
            // changed there.
            await SlidingContentService.Instance.OpenSlidingContentAsync<FollowUpOverviewViewModel>(
                vm);
            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Opens the contact behind the follow-up — the workbench's "go to client" step,
    /// when <see cref="IEntityUi"/> allows opening that kind of entity.
    /// </summary>
    private async Task OpenPartyAsync(FollowUpTaskRow? row)
    {
        if (row is null)
        {
            return;
        }

        // Every party type other than supplier is opened as a client.
        var entityType = row.Dto.PartyType == PartyType.Supplier ? "supplier" : "client";
        // Returns silently when the entity UI cannot open that kind of entity.
        if (!_entityUi.CanOpen(entityType))
        {
            return;
        }

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef(entityType, row.Dto.PartyId));
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }
}
