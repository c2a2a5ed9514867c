using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// The general ledger: the posted lines of the period with their running balance, for one account
/// (opened from the chart of accounts) or all of them, and the trial balance of the period.
/// </summary>
public class LedgerViewModel : ViewModelBase, IRoutableViewModel
{
    private readonly IJournalAppService _journal;
    private readonly IAccountAppService _accounts;

    public LedgerViewModel(IScreen hostScreen, Guid? accountId = null)
    {
        HostScreen = hostScreen;
        AccountId = accountId;
        _journal = ApplicationServiceProvider.ResolveService<IJournalAppService>();
        _accounts = ApplicationServiceProvider.ResolveService<IAccountAppService>();
        var today = DateTime.Today;
        FromDate = new DateTime(today.Year, 1, 1);
        ToDate = today;
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        _ = LoadAsync();
    }

    public IScreen HostScreen { get; }
    public string UrlPathSegment => "ledger";

    /// <summary>The account the ledger is narrowed to; null shows every account.</summary>
    public Guid? AccountId { get; }

    [Reactive] public DateTime? FromDate { get; set; }
    [Reactive] public DateTime? ToDate { get; set; }
    [Reactive] public string AccountTitle { get; set; } = string.Empty;

    /// <summary>Asked for by the treasury page's reconciliation button; the page has no reconciliation part yet.</summary>
    [Reactive] public bool IsReconciliationOpen { get; set; }

    /// <summary>Shows the trial balance instead of the ledger lines.</summary>
    [Reactive] public bool IsTrialBalanceOpen { get; set; }

    [Reactive] public ObservableCollection<LedgerLine> Lines { get; set; } = [];
    [Reactive] public ObservableCollection<TrialBalanceRow> TrialBalance { get; set; } = [];
    [Reactive] public bool IsLoaded { get; set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    /// <summary>
    /// Reads the chart, then the entries of the period, one after the other on the screen's
    /// context, and rebuilds the lines and the trial balance.
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            var chart = await _accounts.GetChartAsync();
            var entries = await _journal.GetEntriesAsync(FromDate, ToDate);
            var byId = chart.ToDictionary(a => a.Id);
            string Label(Guid id) => byId.TryGetValue(id, out var a) ? $"{a.Code} {a.Name}" : string.Empty;

            var lines = entries
                .SelectMany(e => e.Lines.Select(l => (Entry: e, Line: l)))
                .Where(x => AccountId is null || x.Line.AccountId == AccountId)
                .OrderBy(x => x.Entry.Date)
                .Select(x => new LedgerLine
                {
                    Id = x.Line.Id,
                    Label = x.Entry.Description ?? x.Entry.Reference ?? string.Empty,
                    AccountId = x.Line.AccountId,
                    AccountLabel = Label(x.Line.AccountId),
                    Date = x.Entry.Date,
                    Debit = x.Line.Debit,
                    Credit = x.Line.Credit,
                    LetterCode = x.Line.LetterCode,
                    Journal = x.Entry.JournalCode,
                    IsReversal = x.Entry.ReversalOfEntryId is not null,
                    IsReversed = x.Entry.IsReversed
                })
                .ToList();
            decimal balance = 0;
            foreach (var line in lines)
            {
                balance += line.Debit - line.Credit;
                line.Balance = balance;
            }
            Lines = new ObservableCollection<LedgerLine>(lines);

            TrialBalance = new ObservableCollection<TrialBalanceRow>(entries
                .SelectMany(e => e.Lines)
                .GroupBy(l => l.AccountId)
                .Where(g => byId.ContainsKey(g.Key))
                .Select(g => new TrialBalanceRow
                {
                    Code = byId[g.Key].Code,
                    Name = byId[g.Key].Name,
                    Debit = g.Sum(l => l.Debit),
                    Credit = g.Sum(l => l.Credit)
                })
                .OrderBy(r => r.Code));

            AccountTitle = AccountId is { } id ? Label(id) : LanguageLocalizer.Instance["Ledger"];
            LoadErrorText = string.Empty;
        }
        catch (Exception ex)
        {
            LoadErrorText = ex.Message;
        }
        finally
        {
            IsLoaded = true;
        }
    }
}
