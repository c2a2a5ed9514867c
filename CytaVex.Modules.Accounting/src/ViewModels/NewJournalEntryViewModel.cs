/*
 * Side panel for typing a manual journal entry and posting it. It starts with two empty draft
 * lines, and the commands add or remove lines. OnLoadAsync fills the account choices from the
 * chart, sorted by code. SaveAsync sends the entry to the journal service, which judges balance
 * and validity. On success the panel closes with itself as result and Created holds the posted
 * entry; on failure the localized message stays shown.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Side panel that posts a manual journal entry: date, journal, reference, description and its
/// debit and credit lines. The journal service checks the balance and the lines.
/// </summary>
public class NewJournalEntryViewModel : LazyLoadedViewModelBase
{
    private readonly IJournalAppService _journal;
    private readonly IAccountAppService _accounts;

    public NewJournalEntryViewModel(IJournalAppService journal, IAccountAppService accounts)
    {
        _journal = journal;
        _accounts = accounts;
        // Two draft lines start the panel, the least a balanced entry needs.
        DraftLines = [new JournalLineDraft(), new JournalLineDraft()];
        AddLineCommand = ReactiveCommand.Create(() => DraftLines.Add(new JournalLineDraft()));
        RemoveLineCommand = ReactiveCommand.Create<JournalLineDraft>(line =>
        {
            // A null parameter from the view is ignored.
            if (line is not null) DraftLines.Remove(line);
        });
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<NewJournalEntryViewModel>(null));
        BeginLoading();
    }

    [Reactive] public DateTime? EntryDate { get; set; } = DateTime.Today;
    /// <summary>
    /// The journals offered, in display order; OD is the default choice.
    /// </summary>
    public List<JournalCode> Journals { get; } = [JournalCode.OD, JournalCode.Sales, JournalCode.Purchases, JournalCode.Cash, JournalCode.Bank];
    [Reactive] public JournalCode SelectedJournal { get; set; } = JournalCode.OD;
    [Reactive] public string Reference { get; set; } = string.Empty;
    [Reactive] public string Description { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<AccountOption> Accounts { get; set; } = new();
    public ObservableCollection<JournalLineDraft> DraftLines { get; }
    [Reactive] public string Error { get; set; } = string.Empty;

    /// <summary>The posted entry, once saved.</summary>
    public JournalEntry? Created { get; private set; }

    public ReactiveCommand<Unit, Unit> AddLineCommand { get; }
    public ReactiveCommand<JournalLineDraft, Unit> RemoveLineCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var chart = await _accounts.GetChartAsync();
        // Account options are ordered by account code for the picker.
        Accounts = new ObservableCollection<AccountOption>(chart.Select(a => new AccountOption(a.Id, a.Code, a.Name)).OrderBy(a => a.Code));
    }

    private async Task SaveAsync()
    {
        Error = string.Empty;
        // A line with amounts but no account is sent with Guid.Empty as its account, and a cleared
        // date falls back to today.
        try
        {
            // Lines left entirely empty are dropped; the service refuses the rest if they do not balance.
            Created = await _journal.CreateEntryAsync(new JournalEntry
            {
                Date = EntryDate ?? DateTime.Today,
                JournalCode = SelectedJournal,
                Reference = Reference ?? string.Empty,
                Description = Description ?? string.Empty,
                Lines = DraftLines.Where(line => line.Account is not null || line.Debit != 0 || line.Credit != 0)
                    .Select(line => new JournalLine { AccountId = line.Account?.Id ?? Guid.Empty, Debit = line.Debit, Credit = line.Credit })
                    .ToList()
            });
            // Closing with this instance as the result tells the opener that an entry was posted;
            // the close command passes null instead.
            SlidingContentService.Instance.CloseSlidingContent<NewJournalEntryViewModel>(this);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Saisie d'une écriture");
            // The failure is logged, and its message is used as a localization key for the shown
            // error.
            Error = LanguageLocalizer.Instance[ex.Message];
        }
    }
}
