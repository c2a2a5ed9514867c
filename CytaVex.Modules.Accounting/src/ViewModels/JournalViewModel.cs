/*
 * Backs the accounting journal screen. It loads the chart of accounts and every journal entry into
 * memory, wraps each entry in a JournalEntryRow, then filters and pages that list locally.
 * LoadAsync is the shared refresh that runs after posting receipts, generating recurring entries,
 * saving a new entry and confirming a reversal. A throttled search only re-slices the cached list.
 * Reversal takes two steps: AskReverse stores the pending row and opens a dialog, then Confirm or
 * Cancel closes it. The recurring-template panel loads only when it is opened.
 */
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls.Ai;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Read-only row wrapper over a JournalEntry; each total is recomputed from the entry lines every
/// time it is read.
/// </summary>
public sealed class JournalEntryRow
{
    public required JournalEntry Entry { get; init; }
    public DateTime Date => Entry.Date;
    public string Reference => Entry.Reference;
    public string? Description => Entry.Description;
    /// <summary>
    /// Sums every line, e.g. lines debiting 100 and 50 give 150.
    /// </summary>
    public decimal TotalDebit => Entry.Lines.Sum(l => l.Debit);
    public decimal TotalCredit => Entry.Lines.Sum(l => l.Credit);
    public int LineCount => Entry.Lines.Count;

    // IA : actions rapides sur l'écriture.
    private AiActionsMenu? _aiMenu;
    /// <summary>
    /// Built on first access and then cached for the lifetime of the row.
    /// </summary>
    public AiActionsMenu AiMenu => _aiMenu ??= AiActionsMenu.For("journal-entry", Entry.Id, Reference);

    /// <summary>
    /// The row menu is shown when the entry can be reversed or the AI menu offers at least one
    /// action.
    /// </summary>
    public bool HasRowMenu => CanReverse || AiMenu.HasAny;
    /// <summary>
    /// An entry is reversible only if it has not been reversed yet and is not itself the reversal
    /// of another entry.
    /// </summary>
    public bool CanReverse => !Entry.IsReversed && Entry.ReversalOfEntryId is null;
    public bool IsReversed => Entry.IsReversed;
}

public class JournalViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IJournalAppService _journalAppService;
    private readonly IAccountAppService _accountAppService;
    private readonly ICashierPostingService _cashierPosting;
    /// <summary>
    /// Single-slot lock so that only one new-entry panel can be open at a time.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    private readonly IRecurringEntryService _recurring;
    /// <summary>
    /// Full unfiltered list that Matching and SliceCurrentPage read from; LoadAsync replaces it.
    /// </summary>
    private List<JournalEntryRow> _allEntries = new();

    public string? UrlPathSegment { get; }
    public IScreen HostScreen { get; }

    // Écritures récurrentes (modèles mensuels)
    [Reactive] public ObservableCollection<RecurringEntryDto> RecurringTemplates { get; set; } = new();
    [Reactive] public bool IsRecurringOpen { get; set; }
    [Reactive] public string? RecurringSummary { get; set; } = string.Empty;
    /// <summary>
    /// Computed flags like this one are not raised automatically, so the code that changes their
    /// source raises them by hand.
    /// </summary>
    public bool HasRecurringSummary => !string.IsNullOrEmpty(RecurringSummary);
    public bool HasRecurringTemplates => RecurringTemplates.Count > 0;

    // Formulaire de nouveau modèle
    [Reactive] public string? RecurringLabel { get; set; } = string.Empty;
    [Reactive] public AccountOption? RecurringDebitAccount { get; set; }
    [Reactive] public AccountOption? RecurringCreditAccount { get; set; }
    [Reactive] public decimal? RecurringAmount { get; set; }
    [Reactive] public int RecurringDay { get; set; } = 1;

    /// <summary>
    /// Flips the panel state and fetches templates only when the panel opens, not when it closes.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ToggleRecurringCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        IsRecurringOpen = !IsRecurringOpen;
        if (IsRecurringOpen)
        {
            await LoadRecurringAsync();
        }
    });

    private async Task LoadRecurringAsync()
    {
        try
        {
            var list = await _recurring.GetAllAsync();
            // Replaces the whole collection, then raises HasRecurringTemplates because it is
            // computed from the count.
            RecurringTemplates = new ObservableCollection<RecurringEntryDto>(list);
            this.RaisePropertyChanged(nameof(HasRecurringTemplates));
        }
        catch (Exception ex)
        {
            // Load failures are shown in the summary text instead of being thrown.
            RecurringSummary = ex.Message;
            this.RaisePropertyChanged(nameof(HasRecurringSummary));
        }
    }

    public ReactiveCommand<Unit, Unit> SaveRecurringCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        try
        {
            // A missing debit or credit account is sent as Guid.Empty and a missing amount as 0.
            await _recurring.SaveAsync(new RecurringEntryDto
            {
                Label = RecurringLabel!,
                DebitAccountId = RecurringDebitAccount?.Id ?? Guid.Empty,
                CreditAccountId = RecurringCreditAccount?.Id ?? Guid.Empty,
                Amount = RecurringAmount ?? 0,
                DayOfMonth = RecurringDay,
            });
            // reset form
            RecurringLabel = string.Empty;
            RecurringDebitAccount = null;
            RecurringCreditAccount = null;
            RecurringAmount = null;
            RecurringDay = 1;
            RecurringSummary = string.Empty;
            // Reloads after the form reset so the list includes the template just saved.
            await LoadRecurringAsync();
        }
        catch (Exception ex)
        {
            RecurringSummary = ex.Message;
        }
        finally
        {
            // Runs on both success, where the summary was cleared, and failure, where it holds the
            // error.
            this.RaisePropertyChanged(nameof(HasRecurringSummary));
        }
    });

    public ReactiveCommand<RecurringEntryDto, Unit> DeleteRecurringCommand => ReactiveCommand.CreateFromTask(async (RecurringEntryDto? dto) =>
    {
        if (dto is null)
        {
            return;
        }
        // The list is reloaded only when the confirmation reports that the deletion was carried
        // out.
        var done = await ConfirmedDeletion.AskAsync(
            string.Format(LanguageLocalizer.Instance["DeleteRecurringConfirmFormat"], dto.Label),
            () => _recurring.DeleteAsync(dto.Id));
        if (done)
        {
            await LoadRecurringAsync();
        }
    });

    public ReactiveCommand<RecurringEntryDto, Unit> ToggleRecurringActiveCommand => ReactiveCommand.CreateFromTask(async (RecurringEntryDto? dto) =>
    {
        if (dto is null)
        {
            return;
        }
        // Changes the flag on the DTO in place, saves it, then reloads so the list matches the
        // stored state.
        dto.IsActive = !dto.IsActive;
        await _recurring.SaveAsync(dto);
        await LoadRecurringAsync();
    });

    public ReactiveCommand<Unit, Unit> GenerateRecurringCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        try
        {
            // Generates for the current calendar month, taken from the local date.
            var now = DateTime.Today;
            var run = await _recurring.GenerateAsync(now.Year, now.Month);
            var loc = LanguageLocalizer.Instance;
            // When both counts are zero, shows the no-templates message. Otherwise two pluralized
            // phrases are joined with a comma, e.g. 2 generated and 1 already done.
            RecurringSummary = run.Generated == 0 && run.AlreadyDone == 0
                ? loc["NoRecurringTemplates"]
                : Plural.Sentence(run.Generated, "RecurringGeneratedOne", "RecurringGeneratedMany") + ", " +
                  Plural.Format(run.AlreadyDone, "RecurringAlreadyDoneOne", "RecurringAlreadyDoneMany");
            // refresh journal entries to show the new entries
            if (run.Generated > 0)
            {
                // The journal is reloaded only when new entries were actually created.
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            RecurringSummary = ex.Message;
        }
        finally
        {
            this.RaisePropertyChanged(nameof(HasRecurringSummary));
        }
    });

    [Reactive] public ObservableCollection<JournalEntryRow> Entries { get; set; } = new();
    [Reactive] public ObservableCollection<AccountOption> Accounts { get; set; } = new();
    [Reactive] public string? PostingSummary { get; set; } = string.Empty;
    public bool HasPostingSummary => !string.IsNullOrEmpty(PostingSummary);

    public ReactiveCommand<Unit, Unit> PostCashierCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        try
        {
            // Returns how many receipts were posted; zero means the ledger already held them all.
            // The journal reloads in both cases.
            var count = await _cashierPosting.PostMissingAsync();
            var loc = LanguageLocalizer.Instance;
            PostingSummary = count == 0
                ? loc["LedgerAlreadyUpToDate"]
                : $"{count} {loc["ReceiptsPosted"]}";
            this.RaisePropertyChanged(nameof(HasPostingSummary));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            PostingSummary = ex.Message;
            this.RaisePropertyChanged(nameof(HasPostingSummary));
        }
    });

    public ReactiveCommand<Unit, Unit> NewEntryCommand { get; }

    [Reactive] public JournalEntryRow? PendingReversal { get; set; }
    [Reactive] public bool IsReverseConfirmOpen { get; set; }

    /// <summary>Reason for the reversal, captured before confirming.</summary>
    [Reactive] public string? ReverseReason { get; set; } = string.Empty;

    /// <summary>Message displayed when reversal validation fails.</summary>
    [Reactive] public string? ReverseError { get; set; } = string.Empty;

    public bool HasReverseError => !string.IsNullOrEmpty(ReverseError);

    /// <summary>Confirmation question shown in the dialog.</summary>
    public string? ReverseQuestion =>
        PendingReversal is null ? string.Empty : $"{LanguageLocalizer.Instance["ReverseEntryQuestion"]} {PendingReversal.Reference} ?";

    /// <summary>Opens the confirmation dialog for the entry chosen from row menu.</summary>
    public ReactiveCommand<JournalEntryRow, Unit> AskReverseCommand => ReactiveCommand.Create((JournalEntryRow row) =>
    {
        // Ignores a null row or one that can no longer be reversed.
        if (row is null || !row.CanReverse)
        {
            return;
        }
        PendingReversal = row;
        ReverseReason = string.Empty;
        ReverseError = string.Empty;
        IsReverseConfirmOpen = true;
        // ReverseQuestion and HasReverseError are computed, so they are raised by hand after their
        // sources change.
        RaiseReverseState();
    });

    /// <summary>Confirms entry reversal.</summary>
    public ReactiveCommand<Unit, Unit> ConfirmReverseCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        var row = PendingReversal;
        if (row is null)
        {
            return;
        }
        ReverseError = string.Empty;
        try
        {
            // The reason is trimmed and may be null. If the call throws, the dialog stays open
            // with PendingReversal kept, so the error shows and the user can confirm again.
            await _journalAppService.ReverseEntryAsync(row.Entry.Id, ReverseReason?.Trim());
            IsReverseConfirmOpen = false;
            PendingReversal = null;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ReverseError = ex.Message;
        }
        finally
        {
            RaiseReverseState();
        }
    });

    /// <summary>Closes reversal dialog.</summary>
    public ReactiveCommand<Unit, Unit> CancelReverseCommand => ReactiveCommand.Create(() =>
    {
        // ReverseReason is left as is here; AskReverse clears it the next time the dialog opens.
        IsReverseConfirmOpen = false;
        PendingReversal = null;
        ReverseError = string.Empty;
        RaiseReverseState();
    });

    private void RaiseReverseState()
    {
        this.RaisePropertyChanged(nameof(ReverseQuestion));
        this.RaisePropertyChanged(nameof(HasReverseError));
    }

    [Reactive] public string? SearchText { get; set; } = string.Empty;

    public JournalViewModel(
        IJournalAppService journalAppService,
        IAccountAppService accountAppService,
        ICashierPostingService cashierPosting,
        IRecurringEntryService recurring,
        IScreen hostScreen)
    {
        _journalAppService = journalAppService;
        _cashierPosting = cashierPosting;
        _accountAppService = accountAppService;
        _recurring = recurring;
        HostScreen = hostScreen;

        NewEntryCommand = ReactiveCommand.CreateFromTask(OpenNewEntryAsync);
        CurrentPage = 1;

        // Skip(1) drops the value emitted on subscription. The 250 ms throttle waits for typing to
        // pause, and ObserveOn returns to the UI thread before the bound collections are replaced.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // Each new search starts again from the first page.
                CurrentPage = 1;
                SliceCurrentPage();
            });

        BeginLoading();
    }

    /// <summary>
    /// The base-class load hook uses the same full refresh as every other action.
    /// </summary>
    protected override Task OnLoadAsync() => LoadAsync();

    private async Task OpenNewEntryAsync()
    {
        // A zero timeout returns false at once when the lock is held, so a second click is dropped
        // rather than queued.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            var viewModel = (NewJournalEntryViewModel)ApplicationServiceProvider.CreateInstance(typeof(NewJournalEntryViewModel))!;

            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<NewJournalEntryViewModel>(viewModel);

            // A null result means the panel closed without saving, so nothing is reloaded.
            if (result is null)
            {
                return;
            }

            await LoadAsync();
        }
        finally
        {
            // Released in finally so an exception cannot leave the command locked.
            _navigationLock.Release();
        }
    }

    private async Task LoadAsync()
    {
        // Accounts load before entries because search resolves line accounts through Accounts; the
        // options are ordered by code.
        var accounts = await _accountAppService.GetChartAsync();
        Accounts = new ObservableCollection<AccountOption>(
            accounts.Select(a => new AccountOption(a.Id, a.Code, a.Name)).OrderBy(a => a.Code));

        var entries = await _journalAppService.GetEntriesAsync();
        _allEntries = entries.Select(e => new JournalEntryRow { Entry = e }).ToList();

        // A page number of zero is coerced to the first page.
        if (CurrentPage == 0)
        {
            CurrentPage = 1;
        }

        SliceCurrentPage();
    }

    protected override Task LoadPageAsync()
    {
        SliceCurrentPage();
        return Task.CompletedTask;
    }

    private void SliceCurrentPage()
    {
        var matching = Matching();
        // Falls back to page 1 when the current page lies past the filtered results, e.g. a skip
        // count of 40 when only 30 rows match.
        if (CurrentPage > 1 && PageSkipCount >= matching.Count)
        {
            CurrentPage = 1;
        }

        var paged = matching.Skip(PageSkipCount).Take(PageSize).ToList();
        Entries = new ObservableCollection<JournalEntryRow>(paged);
        // Reports the total number of matches and the number of rows on this page to the base
        // paging state.
        UpdatePagingTotals(matching.Count, paged.Count);
    }

    private List<JournalEntryRow> Matching()
    {
        // The search text is trimmed; a blank search returns the cached list itself rather than a
        // filtered copy.
        var search = SearchText?.Trim();
        if (string.IsNullOrEmpty(search))
        {
            return _allEntries;
        }

        // A row matches, ignoring case, on its reference, its description, or the display text of
        // any account used on its lines.
        return _allEntries.Where(row =>
                (row.Reference ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)
                || (row.Description ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)
                || row.Entry.Lines.Any(line => AccountMatches(line.AccountId, search)))
            .ToList();
    }

    private bool AccountMatches(Guid accountId, string search)
    {
        // Linear lookup in Accounts for each line; an account ID missing from the chart never
        // matches.
        var account = Accounts.FirstOrDefault(a => a.Id == accountId);
        return account is not null
            && account.Display.Contains(search, StringComparison.OrdinalIgnoreCase);
    }
}
