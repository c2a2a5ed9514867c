/*
 * Builds an income statement, a balance sheet and two charts for the selected Year from the chart
 * of accounts and the journal entries. LoadAsync walks every entry up to the year's last day and
 * sums credit minus debit per account twice: over all history for the balance sheet, and from
 * January 1 for the income statement and the monthly chart. Changing Year through the commands
 * reloads, and _loadVersion lets only the latest load publish results. Computed getters do not
 * notify on their own, so RaiseDerived and the finally block announce them after each load, and
 * ExportAsync writes whatever the collections hold to CSV.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using System.Collections.Generic;
using System.Linq;

using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Cashiers;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace CytaVex.Modules.Accounting.ViewModels;

public class FinancialStatementsViewModel : ViewModelBase, IRoutableViewModel {
    private readonly IAccountAppService _accountAppService;
    private readonly ICashierAppService _cashierAppService;
    private readonly IJournalAppService _journalAppService;
    /// <summary>
    /// Incremented by every LoadAsync call; a load compares its captured value after awaits, so an
    /// older load that finishes late discards its results and leaves IsLoading to the newest load.
    /// </summary>
    private int _loadVersion;

    [Reactive] public int Year { get; set; }

    [Reactive] public ObservableCollection<StatementLine> Assets { get; set; }
    [Reactive] public ObservableCollection<StatementLine> Liabilities { get; set; }
    [Reactive] public ObservableCollection<StatementLine> Incomes { get; set; }
    [Reactive] public ObservableCollection<StatementLine> Expenses { get; set; }

    [Reactive] public decimal TotalIncome { get; set; }
    [Reactive] public decimal TotalExpense { get; set; }
    [Reactive] public decimal NetResult { get; set; }
    [Reactive] public decimal TotalAssets { get; set; }
    [Reactive] public decimal TotalLiabilities { get; set; }

    [Reactive] public bool IsLoading { get; set; }

    /// <summary>
    /// Computed from the collections, not stored, so it only refreshes in the view when
    /// RaiseDerived or the finally block in LoadAsync raises it.
    /// </summary>
    public bool HasAnything => Incomes.Count > 0 || Expenses.Count > 0 || Assets.Count > 0;
    public bool IsEmpty => !HasAnything && !IsLoading;

    public string TotalIncomeText => Money.Exact(TotalIncome);
    public string TotalExpenseText => Money.Exact(TotalExpense);
    /// <summary>
    /// Shows the magnitude only; the sign is carried by ResultLabel and ResultBrushKey.
    /// </summary>
    public string NetResultText => Money.Exact(Math.Abs(NetResult));

    /// <summary>True if the period shows a profit, false for a loss.</summary>
    public bool IsProfit => NetResult >= 0;
    public string ResultLabel => LanguageLocalizer.Instance[IsProfit ? "Profit" : "Loss"];

    /// <summary>Theme brush key for the result figure (green profit / red loss).</summary>
    public string ResultBrushKey => IsProfit ? "GreenBrush" : "RedBrush";

    /// <summary>
    /// Zero income returns a dash instead of dividing by zero; for example income 1000 and net 150
    /// give 0.15, formatted with P1 as a one-decimal percentage.
    /// </summary>
    public string MarginText => TotalIncome == 0 ? "—" : $"{NetResult / TotalIncome:P1}";

    public decimal BalanceGap => TotalAssets - TotalLiabilities;
    /// <summary>
    /// A gap under one cent counts as balanced, so 0.004 passes and 0.01 does not.
    /// </summary>
    public bool IsBalanced => Math.Abs(BalanceGap) < 0.01m;
    public string BalanceGapText => Money.Exact(Math.Abs(BalanceGap));

    // ── Charts (LiveCharts 2) ────────────────────────────────────
    [Reactive] public ISeries[] MonthlySeries { get; set; }
    [Reactive] public Axis[] MonthlyXAxes { get; set; }
    [Reactive] public Axis[] MonthlyYAxes { get; set; }
    [Reactive] public ISeries[] ExpenseSeries { get; set; }
    public bool HasMonthlyData => TotalIncome != 0 || TotalExpense != 0;
    public bool HasExpenseData => Expenses.Count > 0;

    public string UrlPathSegment { get; }
    public IScreen HostScreen { get; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousYearCommand { get; }
    public ReactiveCommand<Unit, Unit> NextYearCommand { get; }

    public FinancialStatementsViewModel(
        ICashierAppService cashierAppService,
        IAccountAppService accountAppService,
        IJournalAppService journalAppService,
        IScreen hostScreen) {

        // Collections are created before the first load so the computed getters never read a null
        // collection.
        Year = DateTime.Today.Year;
        Assets = new ObservableCollection<StatementLine>();
        Liabilities = new ObservableCollection<StatementLine>();
        Incomes = new ObservableCollection<StatementLine>();
        Expenses = new ObservableCollection<StatementLine>();
        // Starts true so IsEmpty stays false until the first load finishes.
        IsLoading = true;

        MonthlySeries = Array.Empty<ISeries>();
        MonthlyXAxes = new[] { new Axis() };
        MonthlyYAxes = new[] { new Axis { MinLimit = 0 } };
        ExpenseSeries = Array.Empty<ISeries>();

        _cashierAppService = cashierAppService;
        _accountAppService = accountAppService;
        _journalAppService = journalAppService;
        HostScreen = hostScreen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        // Only changes Year; the WhenAnyValue subscription below performs the reload.
        PreviousYearCommand = ReactiveCommand.Create(() => { Year--; });
        NextYearCommand = ReactiveCommand.Create(() => { Year++; });

        // Skip(1) drops the value WhenAnyValue emits on subscription, because the constructor
        // already calls LoadAsync below and would otherwise load twice. The returned task is not
        // awaited, so failures rely on the catch inside LoadAsync.
        this.WhenAnyValue(x => x.Year).Skip(1).Subscribe(_ => LoadAsync());

        LoadAsync();
    }

    /// <summary>
    /// Computes the balance and the result from journal entries — the only data source.
    /// Accounts without a single entry simply do not appear.
    /// The year's result is shown as a dedicated line of the passive side (account 12)
    /// so that the balance always balances.
    /// </summary>
    private async Task LoadAsync() {
        var version = ++_loadVersion;
        IsLoading = true;
        ClearLoadError();

        try {
            var chart = await _accountAppService.GetChartAsync();

            // Entries have no start date because balance-sheet figures are cumulative over all
            // history up to the end of the year.
            var entries = await _journalAppService.GetEntriesAsync(null, new DateTime(Year, 12, 31));
            // A newer load has started meanwhile; its results take precedence.
            if (version != _loadVersion) return;

            var period = new Dictionary<Guid, decimal>();
            var cumulative = new Dictionary<Guid, decimal>();
            var from = new DateTime(Year, 1, 1);

            var monthly = new Dictionary<Guid, decimal[]>();

            foreach (var entry in entries) {
                foreach (var line in entry.Lines) {
                    // Credit side positive, debit side negative — also for assets.
                    var effect = line.Credit - line.Debit;

                    // A missing key leaves cum at 0, so the first line of an account starts from
                    // zero.
                    cumulative.TryGetValue(line.AccountId, out var cum);
                    cumulative[line.AccountId] = cum + effect;

                    // Earlier years feed only the cumulative balances; period totals and months
                    // cover the selected year alone.
                    if (entry.Date < from) continue;

                    period.TryGetValue(line.AccountId, out var per);
                    period[line.AccountId] = per + effect;

                    if (!monthly.TryGetValue(line.AccountId, out var months)) {
                        monthly[line.AccountId] = months = new decimal[12];
                    }
                    // Months are 1 to 12, so March goes into index 2.
                    months[entry.Date.Month - 1] += effect;
                }
            }

            // Accounts are taken from the chart, so a journal account absent from the chart is
            // dropped; zero balances are removed and lines are sorted by magnitude, largest first.
            List<StatementLine> Build(AccountType type, bool invertSign, IReadOnlyDictionary<Guid, decimal> source)
                => chart.Where(a => a.Type == type && source.ContainsKey(a.Id))
                    .Select(a => new StatementLine {
                        Code = a.Code,
                        Name = a.Name,
                        // Positive assets and expenses, positive liabilities and income.
                        Amount = invertSign ? -source[a.Id] : source[a.Id]
                    })
                    .Where(l => l.Amount != 0)
                    .OrderByDescending(l => Math.Abs(l.Amount))
                    .ToList();

            // Assets are normally debited, so a -500 cumulative effect shows as 500.
            var assets = Build(AccountType.Asset, true, cumulative);
            // Liabilities and equity are each sorted on their own, then equity follows
            // liabilities.
            var liabilities = Build(AccountType.Liability, false, cumulative)
                .Concat(Build(AccountType.Equity, false, cumulative))
                .ToList();

            // Year result → a line of the passive side (account 12, Resultat de l'exercice).
            var resultOfPeriod = cumulative
                .Where(m => chart.Any(a => a.Id == m.Key
                    && (a.Type == AccountType.Income || a.Type == AccountType.Expense)))
                .Sum(m => m.Value);

            // resultOfPeriod sums cumulative income and expense effects, so income credited 1000
            // and expense debited 700 give 1000 - 700 = 300, a profit that is positive like other
            // liabilities.
            if (resultOfPeriod != 0) {
                // Appended after sorting, so the result line always ends the passive side; its
                // name comes from the chart account coded "12" when present, else a localized
                // text.
                liabilities.Add(new StatementLine {
                    Code = "12",
                    Name = chart.FirstOrDefault(a => a.Code == "12")?.Name
                            ?? LanguageLocalizer.Instance["ResultOfPeriod"],
                    Amount = resultOfPeriod
                });
            }

            var incomes = Build(AccountType.Income, false, period);
            var expenses = Build(AccountType.Expense, true, period);

            // Each line's Share is its magnitude relative to the largest in its list, so 200 and
            // 50 give 1.0 and 0.25; an empty or all-zero list leaves Share untouched.
            void Share(List<StatementLine> lines) {
                var max = lines.Count == 0 ? 0 : lines.Max(l => Math.Abs(l.Amount));
                if (max == 0) return;
                foreach (var l in lines) l.Share = (double)(Math.Abs(l.Amount) / max);
            }
            Share(assets); Share(liabilities); Share(incomes); Share(expenses);

            // New collections are assigned instead of refilling the old ones, so the Reactive
            // setters notify the view of each replaced list.
            Assets = new ObservableCollection<StatementLine>(assets);
            Liabilities = new ObservableCollection<StatementLine>(liabilities);
            Incomes = new ObservableCollection<StatementLine>(incomes);
            Expenses = new ObservableCollection<StatementLine>(expenses);

            // These totals come from period lines only, while the result line in liabilities uses
            // cumulative figures.
            TotalIncome = incomes.Sum(l => l.Amount);
            TotalExpense = expenses.Sum(l => l.Amount);
            NetResult = TotalIncome - TotalExpense;
            TotalAssets = assets.Sum(l => l.Amount);
            // Includes the year-result line, which is what lets TotalAssets and TotalLiabilities
            // meet.
            TotalLiabilities = liabilities.Sum(l => l.Amount);

            BuildCharts(chart, monthly, expenses);

            // Raised last, after every source value above is set, so dependent text reads final
            // values.
            RaiseDerived();
        } catch (Exception ex) {
            // A failure of a superseded load is ignored so it cannot overwrite the newer load's
            // state.
            if (version != _loadVersion) return;
            DisplayError(ex.Message, 2);
            // The exception message is used as a localization key for the load error text.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        } finally {
            // Also raised here because a failed load skips RaiseDerived, and IsEmpty depends on
            // IsLoading.
            if (version == _loadVersion) {
                IsLoading = false;
                this.RaisePropertyChanged(nameof(IsEmpty));
                this.RaisePropertyChanged(nameof(HasAnything));
            }
        }
    }

    /// <summary>Income vs expense per month, and the top-6/others split of expenses.</summary>
    private void BuildCharts(
        IReadOnlyList<Account> chart,
        IReadOnlyDictionary<Guid, decimal[]> monthly,
        IReadOnlyList<StatementLine> expenses) {

        var incomeIds = chart.Where(a => a.Type == AccountType.Income).Select(a => a.Id).ToHashSet();
        var expenseIds = chart.Where(a => a.Type == AccountType.Expense).Select(a => a.Id).ToHashSet();

        var incomeByMonth = new double[12];
        var expenseByMonth = new double[12];

        // Accounts that are neither income nor expense add to no bar; expense months are negated
        // so debits draw as positive bars.
        foreach (var (accountId, months) in monthly) {
            for (var i = 0; i < 12; i++) {
                // Income accounts are credited, so their movements are already positive.
                if (incomeIds.Contains(accountId)) incomeByMonth[i] += (double)months[i];
                // Expense accounts are negative (they are debited), and we want positive bars.
                if (expenseIds.Contains(accountId)) expenseByMonth[i] += (double)(-months[i]);
            }
        }

        var loc = LanguageLocalizer.Instance;

        MonthlySeries = new ISeries[] {
            new ColumnSeries<double> {
                Values = incomeByMonth,
                Name = loc["TotalIncome"],
                Fill = new SolidColorPaint(SKColor.Parse("#1DBF73")),
                Rx = 0, Ry = 0
            },
            new ColumnSeries<double> {
                Values = expenseByMonth,
                Name = loc["TotalExpense"],
                Fill = new SolidColorPaint(SKColor.Parse("#EF4444")),
                Rx = 0, Ry = 0
            }
        };
        MonthlyXAxes = new[] {
            new Axis {
                // Month abbreviations follow the localizer's culture, one per month of the
                // selected year.
                Labels = Enumerable.Range(1, 12)
                    .Select(m => new DateTime(Year, m, 1).ToString("MMM", loc.Culture))
                    .ToArray(),
                LabelsRotation = 0
            }
        };
        MonthlyYAxes = new[] { new Axis { MinLimit = 0 } };

        // Expense breakdown: biggest accounts get their own slice, the rest is merged.
        string[] palette = {
            "#EF4444", "#FF9F0A", "#5654D4", "#1794E0", "#8E8E93", "#B45309"
        };

        // expenses is already sorted by magnitude, so the first six are the largest; with nine
        // lines, six get slices and three are summed into otherExpense.
        var topExpenses = expenses.Take(6).ToList();
        var otherExpense = expenses.Skip(6).Sum(l => l.Amount);

        // The index never exceeds five here, so each of the six palette colors is used at most
        // once.
        var slices = topExpenses.Select((line, i) => (ISeries)new PieSeries<decimal> {
            Values = new[] { line.Amount },
            Name = line.Name,
            Fill = new SolidColorPaint(SKColor.Parse(palette[i % palette.Length])),
            InnerRadius = 55,
            DataLabelsPaint = null
        }).ToList();

        // The merged slice appears only when the remainder is positive; a zero or net-negative
        // remainder adds no slice.
        if (otherExpense > 0) {
            slices.Add(new PieSeries<decimal> {
                Values = new[] { otherExpense },
                Name = loc["OtherAccounts"],
                Fill = new SolidColorPaint(SKColor.Parse("#C7C7CC")),
                InnerRadius = 55,
                DataLabelsPaint = null
            });
        }

        ExpenseSeries = slices.ToArray();
    }

    /// <summary>
    /// Lists every getter computed from the totals or collections, since none of them raises change
    /// notifications itself.
    /// </summary>
    private void RaiseDerived() {
        foreach (var p in new[] {
            nameof(TotalIncomeText), nameof(TotalExpenseText), nameof(NetResultText),
            nameof(IsProfit), nameof(ResultLabel), nameof(ResultBrushKey), nameof(MarginText),
            nameof(BalanceGap), nameof(IsBalanced), nameof(BalanceGapText),
            nameof(HasAnything), nameof(IsEmpty), nameof(HasMonthlyData), nameof(HasExpenseData)
        }) {
            this.RaisePropertyChanged(p);
        }
    }

    /// <summary>Writes the statement one line per row, all sections together.</summary>
    private async Task ExportAsync() {
        try {
            // Rows follow the order incomes, expenses, assets, liabilities and use the amounts as
            // displayed, from the last successful load.
            await CsvExporter.ExportAsync(
                $"etats-financiers-{Year}",
                new[] { "Section", "Code", "Compte", "Montant" },
                Incomes.Select(l => new object[] { "Produits", l.Code, l.Name, l.Amount })
                    .Concat(Expenses.Select(l => new object[] { "Charges", l.Code, l.Name, l.Amount }))
                    .Concat(Assets.Select(l => new object[] { "Actif", l.Code, l.Name, l.Amount }))
                    .Concat(Liabilities.Select(l => new object[] { "Passif", l.Code, l.Name, l.Amount }))
                    .ToList());
        } catch (Exception ex) {
            // Export failures are only displayed; no state is changed.
            DisplayError(ex.Message, 2);
        }
    }
}
