/*
 * Builds a paged, searchable list of the chart of accounts with balances for the chosen date
 * range. LoadAsync fetches the chart and journal balances, walks the account tree depth-first into
 * _allRows, and then calls ApplySearch. ApplySearch filters those rows into _filtered and copies
 * the current page into Accounts. Throttled observers rerun these steps when the dates or the
 * search text change. Selecting a row opens its ledger, and adding or deleting an account reloads
 * everything.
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
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

public sealed class AccountRow
{
    public required Account Account { get; init; }
    public string Code => Account.Code;
    public string Name => Account.Name;
    public AccountType Type => Account.Type;
    public decimal Balance { get; init; }
    public int Movements { get; init; }
    public int Depth { get; init; }
    /// <summary>
    /// This is settable because Walk fills it in only after all children are visited; it holds the
    /// row's own balance plus every descendant's.
    /// </summary>
    public decimal RolledBalance { get; set; }
    /// <summary>
    /// Each depth level adds four non-breaking spaces, so depth 2 puts eight before the code.
    /// </summary>
    public string IndentedCode => new string('\u00A0', Depth * 4) + Code;
}

public class ChartOfAccountsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IAccountAppService _accountAppService;
    /// <summary>
    /// Holds one slot; AddCommand takes it with a zero timeout, so a second add while one is open
    /// returns at once instead of queueing.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    private List<AccountRow> _allRows = new();
    private List<AccountRow> _filtered = new();

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { nameof(Account) };

    public string UrlPathSegment { get; }
    public IScreen HostScreen { get; }

    public ChartOfAccountsViewModel(IAccountAppService accountAppService, IScreen hostScreen)
    {
        _accountAppService = accountAppService;
        HostScreen = hostScreen;

        // WhenAnyValue emits the current dates on subscription, so this also runs the first load;
        // the 150 ms throttle merges quick edits of both dates into one reload.
        this.WhenAnyValue(x => x.FromDate, x => x.ToDate)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                // The async lambda runs as async void, so an exception not caught here would go
                // unobserved rather than shown.
                try
                {
                    await LoadAsync();
                }
                catch (Exception ex)
                {
                    DisplayError(ex.Message);
                }
            });

        this.WhenAnyValue(x => x.SelectedRow)
            .WhereNotNull()
            .Subscribe(async row =>
            {
                // Clearing the selection lets the same row be picked again later; the null this
                // emits is dropped by WhereNotNull.
                SelectedRow = null;
                await HostScreen.Router.Navigate.Execute(
                    new LedgerViewModel(HostScreen, row.Account.Id));
            });

        // Skip(1) drops the initial empty value, so construction does not run a filter pass before
        // any rows are loaded.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplySearch());

        BeginLoading();
    }

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>
    /// Page changes only re-slice the cached rows and make no service call.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        ApplySearch();
        return Task.CompletedTask;
    }

    public bool HasAccounts => _filtered.Count > 0;

    [Reactive]
    public string SearchText { get; set; } = string.Empty;

    [Reactive] public ObservableCollection<AccountRow> Accounts { get; set; } = new();

    private void ApplySearch()
    {
        string search = SearchText?.Trim();
        // With no search text, _filtered is the same list as _allRows, keeping tree order and
        // depths. Otherwise, rows whose code or name contains the text (ignoring case) are copied
        // with Depth 0, giving a flat list with unchanged balances.
        _filtered = string.IsNullOrEmpty(search)
            ? _allRows
            : _allRows.Where(row =>
                    row.Code.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Name.Contains(search, StringComparison.OrdinalIgnoreCase))
                .Select(row => new AccountRow
                {
                    Account = row.Account,
                    Balance = row.Balance,
                    Movements = row.Movements,
                    RolledBalance = row.RolledBalance,
                    Depth = 0,
                }).ToList();

        // Once a search narrows the results so the current page's skip count reaches past them,
        // paging falls back to the first page.
        if (CurrentPage > 1 && PageSkipCount >= _filtered.Count)
            CurrentPage = 1;
        var pageRows = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        Accounts = new ObservableCollection<AccountRow>(pageRows);
        UpdatePagingTotals(_filtered.Count, pageRows.Count);
        // HasAccounts is computed from _filtered, so its change must be announced by hand.
        this.RaisePropertyChanged(nameof(HasAccounts));
    }

    [Reactive]
    public AccountRow? SelectedRow { get; set; }

    [Reactive] public DateTime? FromDate { get; set; }
    [Reactive] public DateTime? ToDate { get; set; }

    public ReactiveCommand<Unit, Unit> AddCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        if (!await _navigationLock.WaitAsync(0))
            return;

        try
        {
            var settings = (AddAccountViewModel)
                ApplicationServiceProvider.CreateInstance(typeof(AddAccountViewModel));
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddAccountViewModel>(settings);
            // With no result from the panel there is nothing to reload.
            if (result is null)
                return;

            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    });

    public ReactiveCommand<AccountRow, Unit> DeleteCommand => ReactiveCommand.CreateFromTask<AccountRow>(async row =>
    {
        try
        {
            // AskAsync receives the delete action itself; the list reloads only when the user
            // confirmed.
            bool confirmed = await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["DeleteAccountConfirmFormat"], row.Code, row.Name),
                () => _accountAppService.DeleteAccountAsync(row.Account.Id),
                ConfirmationNature.Specific);
            if (confirmed)
                await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    });

    private async Task LoadAsync()
    {
        var chart = await _accountAppService.GetChartAsync();
        var balances = await _accountAppService.GetJournalBalancesAsync(FromDate, ToDate);

        // Accounts with no entry in the balances map count as zero.
        decimal Own(Account account) =>
            balances.TryGetValue(account.Id, out var b) ? b.Balance : 0m;

        // An account whose ParentId is not in the chart is treated as a root below, so it is still
        // listed.
        var knownIds = chart.Select(a => a.Id).ToHashSet();
        var childrenByParent = chart.Where(a => a.ParentId is Guid pid && knownIds.Contains(pid))
            .GroupBy(a => a.ParentId!.Value)
            .ToDictionary(g => g.Key, g => g.OrderBy(a => a.Code).ToList());

        var rows = new List<AccountRow>();

        // Rows are added before their children, so rows ends up in display order. RolledBalance is
        // own plus each child's rolled total: a parent at 100 with children at 20 and -5 rolls up
        // to 115.
        AccountRow Walk(Account account, int depth)
        {
            var row = new AccountRow
            {
                Account = account,
                Depth = depth,
                Balance = Own(account),
                Movements = balances.TryGetValue(account.Id, out var b) ? b.Movements : 0,
            };
            rows.Add(row);
            decimal total = row.Balance;
            if (childrenByParent.TryGetValue(account.Id, out var kids))
                foreach (var kid in kids)
                    total += Walk(kid, depth + 1).RolledBalance;
            row.RolledBalance = total;
            return row;
        }

        foreach (var root in chart.Where(a => a.ParentId is not Guid pid || !knownIds.Contains(pid))
                                  .OrderBy(a => a.Code))
            Walk(root, 0);

        _allRows = rows;
        // A fresh load always starts from the first page.
        CurrentPage = 1;
        ApplySearch();
    }
}
