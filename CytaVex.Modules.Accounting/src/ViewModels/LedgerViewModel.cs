/*
 * Builds the general ledger of a period, with the bank reconciliation shown beside it. LoadAsync
 * reads the chart and the period's journal entries. From them it builds two things: the dated
 * lines with a running balance, filtered to AccountId when one is given, and a trial balance over
 * every account. The reconciliation part pairs a pasted bank statement with the book lines of the
 * chosen bank account, keeps the confirmed pairs and lists or undoes past matches. Changing the
 * bank account reloads that history. FromDate and ToDate bound both the ledger and the book lines
 * offered for matching.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;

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
        // The period opens on the first of January of the current year and ends today.
        var today = DateTime.Today;
        FromDate = new DateTime(today.Year, 1, 1);
        ToDate = today;
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        OpenLetteringCommand = ReactiveCommand.CreateFromTask(OpenLetteringAsync);
        MatchStatementCommand = ReactiveCommand.CreateFromTask(MatchStatementAsync);
        ConfirmMatchesCommand = ReactiveCommand.CreateFromTask(ConfirmMatchesAsync);
        UnmatchCommand = ReactiveCommand.CreateFromTask<ReconHistoryRow>(UnmatchAsync);
        // The bank accounts and their history are read when the reconciliation part is shown.
        this.WhenAnyValue(x => x.IsReconciliationOpen).Where(open => open).Subscribe(async _ => await LoadReconciliationAsync());
        // Skip(1) drops the initial null emission, so only real account changes reload the
        // history.
        this.WhenAnyValue(x => x.ReconciliationAccount).Skip(1).Subscribe(async _ => await LoadReconciliationAsync());
        _ = LoadAsync();
    }

    public IScreen HostScreen { get; }
    public string UrlPathSegment => "ledger";

    /// <summary>The account the ledger is narrowed to; null shows every account.</summary>
    public Guid? AccountId { get; }

    [Reactive] public DateTime? FromDate { get; set; }
    [Reactive] public DateTime? ToDate { get; set; }
    [Reactive] public string AccountTitle { get; set; } = string.Empty;

    /// <summary>Shows the bank reconciliation part; the treasury page's reconciliation button opens the ledger with it.</summary>
    [Reactive] public bool IsReconciliationOpen { get; set; }

    [Reactive] public List<BankAccountDto> BankAccounts { get; set; } = [];
    [Reactive] public BankAccountDto? ReconciliationAccount { get; set; }
    /// <summary>The bank statement as CSV (Date;Libellé;Montant), as pasted from the bank's export.</summary>
    [Reactive] public string StatementText { get; set; } = string.Empty;
    [Reactive] public List<ReconciliationMatch> Proposed { get; set; } = [];
    [Reactive] public List<BankStatementLine> OnlyOnStatement { get; set; } = [];
    [Reactive] public List<BankBookLine> OnlyInBooks { get; set; } = [];
    [Reactive] public ObservableCollection<ReconHistoryRow> ReconHistory { get; set; } = [];
    [Reactive] public string ReconciliationMessage { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> OpenLetteringCommand { get; }
    public ReactiveCommand<Unit, Unit> MatchStatementCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmMatchesCommand { get; }
    public ReactiveCommand<ReconHistoryRow, Unit> UnmatchCommand { get; }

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
            // Accounts missing from the chart get an empty label instead of throwing.
            string Label(Guid id) => byId.TryGetValue(id, out var a) ? $"{a.Code} {a.Name}" : string.Empty;

            // Each entry line is paired with its entry so it can take the entry's date, label and
            // journal. OrderBy is stable, so lines of the same date keep their entry order.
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
            // The running balance starts at zero for the first shown line and adds debit minus
            // credit. For example, a debit of 100 then a credit of 30 gives balances of 100 and
            // 70. It covers only the filtered lines of the period.
            decimal balance = 0;
            foreach (var line in lines)
            {
                balance += line.Debit - line.Credit;
                line.Balance = balance;
            }
            Lines = new ObservableCollection<LedgerLine>(lines);

            // The trial balance ignores AccountId and totals every entry line per account.
            // Accounts absent from the chart are dropped, and rows sort by account code.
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

            // A narrowed ledger is titled with the account's code and name; otherwise a localized
            // generic title is used.
            AccountTitle = AccountId is { } id ? Label(id) : LanguageLocalizer.Instance["Ledger"];
            LoadErrorText = string.Empty;
        }
        catch (Exception ex)
        {
            LoadErrorText = ex.Message;
        }
        finally
        {
            // IsLoaded turns true even when the load failed, so the view stops waiting either way.
            IsLoaded = true;
        }
    }

    /// <summary>Opens the lettering of the third-party accounts, on the ledger's account when it is one; a change reloads the ledger.</summary>
    private async Task OpenLetteringAsync()
    {
        // When AccountId is null or not a chart account, no account is passed and the lettering
        // opens without a preset account.
        var account = (await _accounts.GetChartAsync()).Where(a => a.Id == AccountId)
            .Select(a => new ThirdPartyAccountDto { Id = a.Id, Code = a.Code, Name = a.Name }).FirstOrDefault();
        var lettering = (LetteringViewModel)ApplicationServiceProvider.CreateInstance(typeof(LetteringViewModel), account is null ? [] : [account]);
        await SlidingContentService.Instance.OpenSlidingContentAsync<LetteringViewModel>(lettering);
        // The ledger is reread only if the lettering reports a change.
        if (lettering.Changed)
            await LoadAsync();
    }

    private async Task LoadReconciliationAsync()
    {
        try
        {
            // Bank accounts are fetched once, on the first load. The default is the transfer
            // account, else the first account, and is kept only if none was picked.
            if (BankAccounts.Count == 0)
            {
                BankAccounts = await ApplicationServiceProvider.ResolveService<ITreasuryService>().GetAccountsAsync();
                // Setting ReconciliationAccount here also fires the subscription on that property,
                // so a second load starts alongside this one.
                ReconciliationAccount ??= BankAccounts.FirstOrDefault(a => a.IsDefaultForTransfers) ?? BankAccounts.FirstOrDefault();
            }
            var account = ReconciliationAccount;
            // The account may still be null when there are no bank accounts; the history is then
            // asked for with a null id.
            var history = await ApplicationServiceProvider.ResolveService<IBankReconciliationAppService>().GetHistoryAsync(account?.Id);
            // A newer account was picked while this one loaded; its own load fills the history.
            if (!ReferenceEquals(account, ReconciliationAccount)) return;
            ReconHistory = new ObservableCollection<ReconHistoryRow>(history.Select(match => new ReconHistoryRow(match)));
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            ReconciliationMessage = LanguageLocalizer.Instance[ex.Message];
        }
    }

    /// <summary>
    /// Pairs the statement's lines with the account's posted lines of the period; nothing is kept
    /// until the pairs are confirmed.
    /// </summary>
    private async Task MatchStatementAsync()
    {
        // Without a chosen bank account there is nothing to match.
        if (ReconciliationAccount is not { } account)
            return;
        // A null statement text is parsed as empty.
        var statement = BankReconciliation.ParseCsv(StatementText ?? string.Empty);
        // Book lines are the period's lines posted to the bank account's accounting account,
        // signed as debit minus credit. For example, a credit of 250 becomes -250.
        var books = (await _journal.GetEntriesAsync(FromDate, ToDate))
            .SelectMany(e => e.Lines.Where(l => l.AccountId == account.AccountingAccountId).Select(l => new BankBookLine
            {
                Id = l.Id,
                Date = e.Date,
                Label = e.Description ?? e.Reference ?? string.Empty,
                Amount = l.Debit - l.Credit
            }))
            .ToList();
        var result = await ApplicationServiceProvider.ResolveService<IBankReconciliationAppService>().MatchAsync(account.Id, statement, books);
        // The proposals and both lists of leftovers replace the previous run's results.
        Proposed = result.Result.Matched;
        OnlyOnStatement = result.Result.OnlyOnStatement;
        OnlyInBooks = result.Result.OnlyInBooks;
        // The message reports the statement line count, the pair count and how many lines were
        // already reconciled.
        ReconciliationMessage = string.Format(LanguageLocalizer.Instance["ReconciliationMatchedFormat"],
            statement.Count, Proposed.Count, result.AlreadyReconciled);
    }

    private async Task ConfirmMatchesAsync()
    {
        // Confirming does nothing without an account or without proposed pairs.
        if (ReconciliationAccount is not { } account || Proposed.Count == 0)
            return;
        var stored = await ApplicationServiceProvider.ResolveService<IBankReconciliationAppService>().ConfirmAsync(account.Id, Proposed);
        // Proposals are cleared once stored, so a second confirm sends nothing.
        Proposed = [];
        ReconciliationMessage = string.Format(LanguageLocalizer.Instance["ReconciliationConfirmedFormat"], stored);
        // The history is reread so the confirmed pairs appear in it.
        await LoadReconciliationAsync();
    }

    private async Task UnmatchAsync(ReconHistoryRow? row)
    {
        if (row is null)
            return;
        // A match is undone by its book line id, then the history is reread.
        await ApplicationServiceProvider.ResolveService<IBankReconciliationAppService>().UnmatchAsync(row.Dto.BookLineId);
        await LoadReconciliationAsync();
    }
}
