/*
 * Runs the cash register list. One request builder combines the search text, the current filter,
 * the page and the sort. That request loads a page of movements, and then the summary cards are
 * recomputed from unpaged totals and the cash position. The commands open sliding panels or a
 * confirmation dialog, and any that returns a result reloads the list, so the rows and cards stay
 * in step. The add panels, tool panels and row overview share one semaphore, so at most one of
 * them is open at a time. The constructor ends with BeginLoading, and OnLoadAsync hands the
 * cashier names to the filter before the first list load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Modules.Cashier.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Cashier.ViewModels;

/// <summary>
/// The cash register page (menu "Cashier"): the movements, page by page, searched and filtered
/// (cashier name, dates, types), the balance cards, and the entries to record a movement, count
/// the till or print the day journal. A row opens the movement's own page.
/// </summary>
public class CashierViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ICashierAppService _cashierAppService;
    private readonly ICashierNameAppService _cashierNameAppService;
    private readonly ICashPositionService _cashPosition;
    /// <summary>
    /// One slot, always taken with WaitAsync(0): a second click while a panel is open returns at
    /// once instead of queuing another panel. Only the add panels, the tool panels and the row
    /// overview take it; edit, confirm and cheque actions do not.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    public CashierViewModel(ICashierAppService cashierAppService,
                            ICashierNameAppService cashierNameAppService,
                            ICashPositionService cashPosition,
                            IScreen? screen = null)
    {
        _cashierAppService = cashierAppService;
        _cashierNameAppService = cashierNameAppService;
        _cashPosition = cashPosition;
        HostScreen = screen;
        // Five characters of a new GUID's first group give each instance its own short route
        // segment.
        UrlPathSegment = Guid.NewGuid().ToString()[..5];
        // Starts as an empty collection so the grid and the empty-state binding have a Count
        // before the first load; each load replaces it rather than filling it.
        CashierList = [];
        // The filter view model receives this page; LoadData(filter) is the public entry that
        // takes a filter.
        FilterCashierVm = new FilterCashierViewModel(this);

        // All six add commands open the same add panel, differing only in the preset transaction
        // type.
        AddNewCashierCommand = ReactiveCommand.CreateFromTask(() => ShowAddCashierViewAsync(TransactionType.In));
        AddNewCashierDeCommand = ReactiveCommand.CreateFromTask(() => ShowAddCashierViewAsync(TransactionType.Out));
        AddNewDebtCommand = ReactiveCommand.CreateFromTask(() => ShowAddCashierViewAsync(TransactionType.Debt));
        AddDepositCommand = ReactiveCommand.CreateFromTask(() => ShowAddCashierViewAsync(TransactionType.Deposit));
        AddWithdrawalCommand = ReactiveCommand.CreateFromTask(() => ShowAddCashierViewAsync(TransactionType.Withdrawal));
        AddNewInitialCommand = ReactiveCommand.CreateFromTask(() => ShowAddCashierViewAsync(TransactionType.InitialBalance));
        OpenCashCountCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync<CashCountPanelViewModel>());
        OpenDayJournalCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync<DayJournalPanelViewModel>());
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        EditCashierCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(EditCashierAsync);
        DeleteCashierCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(cashier => ConfirmAsync(cashier, DeleteCashierAsync));
        // Purge goes through the same confirmation as delete but calls the service directly,
        // without the supplier-settlement check that DeleteCashierAsync makes.
        PurgeCashierCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(cashier => ConfirmAsync(cashier, c => _cashierAppService.PurgeAsync(c.Id)));
        // Printing opens the receipt for the movement's Id and does not reload the list.
        PrintCashierCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(cashier =>
            ApplicationServiceProvider.CreatePerCallService<IReceiptDocumentService>().OpenAsync(cashier.Id));
        // Each cheque command sets one status and then reloads, so the row and the cards show it.
        MarkChequeDepositedCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(cashier => SetChequeStatusAsync(cashier, ChequeStatus.Deposited));
        MarkChequeClearedCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(cashier => SetChequeStatusAsync(cashier, ChequeStatus.Cleared));
        MarkChequeBouncedCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(cashier => SetChequeStatusAsync(cashier, ChequeStatus.Bounced));

        // A new search starts again from page 1, once typing has paused.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(300))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
                // Skip(1) drops the value WhenAnyValue emits on subscription, so construction
                // starts no search. Throttle lets only the last text through after 300 ms without
                // change: typing "abc" quickly gives one load, for "abc". ObserveOn returns to the
                // UI thread because the handler sets reactive properties. The page goes back to 1
                // because the old page number may lie beyond the new result count.
                CurrentPage = 1;
                _ = LoadData();
            });

        // Choosing a row opens the movement; the selection is cleared after, so the same row can
        // be opened again.
        this.WhenAnyValue(x => x.SelectedCashier)
            .WhereNotNull()
            .Subscribe(async cashier =>
            {
                // When the lock is busy the row click is ignored.
                if (!await _navigationLock.WaitAsync(0)) return;
                try
                {
                    // The overview is created with the selected DTO as its argument.
                    var overview = ApplicationServiceProvider.CreateInstance<CashierOverviewViewModel>(cashier);
                    var result = await SlidingContentService.Instance.OpenSlidingContentAsync(overview, false, false);
                    // WhenAnyValue only fires on a change, so resetting to null lets the same row
                    // fire again; WhereNotNull keeps this reset from opening anything.
                    SelectedCashier = null;
                    // A null result means the overview closed without change, so no reload.
                    if (result is not null) await LoadData();
                }
                finally { _navigationLock.Release(); }
            });

        BeginLoading();
    }

    public string UrlPathSegment { get; }
    public IScreen? HostScreen { get; }

    [Reactive] public string SearchText { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<GetCashierDto> CashierList { get; set; }
    [Reactive] public GetCashierDto? SelectedCashier { get; set; }
    [Reactive] public FilterCashierViewModel FilterCashierVm { get; set; }

    /// <summary>The filter the list is loaded with; null shows every movement.</summary>
    public CashierFilterLocal? Filter { get; private set; }

    [Reactive] public decimal OverallBalanceAmount { get; set; }
    [Reactive] public decimal InMoneyAmount { get; set; }
    [Reactive] public decimal OutMoneyAmount { get; set; }
    [Reactive] public decimal DebtMoneyAmount { get; set; }
    [Reactive] public decimal CashBalanceAmount { get; set; }
    [Reactive] public decimal BankBalanceAmount { get; set; }

    public ReactiveCommand<Unit, Unit> AddNewCashierCommand { get; }
    public ReactiveCommand<Unit, Unit> AddNewCashierDeCommand { get; }
    public ReactiveCommand<Unit, Unit> AddNewDebtCommand { get; }
    public ReactiveCommand<Unit, Unit> AddDepositCommand { get; }
    public ReactiveCommand<Unit, Unit> AddWithdrawalCommand { get; }
    public ReactiveCommand<Unit, Unit> AddNewInitialCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenCashCountCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenDayJournalCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }

    public ReactiveCommand<GetCashierDto, Unit> EditCashierCommand { get; }
    public ReactiveCommand<GetCashierDto, Unit> DeleteCashierCommand { get; }
    public ReactiveCommand<GetCashierDto, Unit> PurgeCashierCommand { get; }
    public ReactiveCommand<GetCashierDto, Unit> PrintCashierCommand { get; }
    public ReactiveCommand<GetCashierDto, Unit> MarkChequeDepositedCommand { get; }
    public ReactiveCommand<GetCashierDto, Unit> MarkChequeClearedCommand { get; }
    public ReactiveCommand<GetCashierDto, Unit> MarkChequeBouncedCommand { get; }

    /// <summary>
    /// Zero until the filter view model exists.
    /// </summary>
    public override int ActiveFilterCount => FilterCashierVm?.ActiveCount ?? 0;

    protected override async Task OnLoadAsync()
    {
        // The names are loaded first so the filter fields have their choices before the list
        // appears.
        await FilterCashierVm.SetCashierNames(await _cashierNameAppService.GetAllCashierNameDto());
        await LoadData();
    }

    /// <summary>
    /// Paging reloads with the current filter and the current page number.
    /// </summary>
    protected override Task LoadPageAsync() => LoadData();

    /// <summary>
    /// Loads the page with the given filter (the filter fields pass theirs, the reset null);
    /// without an argument the current filter stays.
    /// </summary>
    public Task LoadData(CashierFilterLocal? filter) => LoadFilteredAsync(filter);

    private async Task LoadFilteredAsync(CashierFilterLocal? filter)
    {
        Filter = filter;
        CurrentPage = 1;
        await LoadData();
    }

    /// <summary>
    /// Used for the page (paged: true), the totals and the export (paged: false), so all three see
    /// the same criteria. Blank search text becomes null and other text is trimmed; with no sort
    /// chosen, SortDescending is false.
    /// </summary>
    private PagedCashierResultRequestDto Request(bool paged) => new()
    {
        MaxResultCount = PageSize,
        SkipCount = PageSkipCount,
        IsPageResult = paged,
        IsLoadWithRelationships = true,
        Search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
        StartDate = Filter?.StartDate,
        EndDate = Filter?.EndDate,
        CashierType = Filter?.CashierType,
        TransactionType = Filter?.TransactionType,
        EntityType = Filter?.EntityType,
        CashierNameId = Filter?.CashierName?.Id,
        ProjectId = Filter?.Project?.Id,
        ClientId = Filter?.Client?.Id,
        SupplierId = Filter?.Supplier?.Id,
        BankAccountId = Filter?.BankAccount?.Id,
        SortKey = CurrentSort?.Key,
        SortDescending = CurrentSort?.IsDescending ?? false,
    };

    private async Task LoadData()
    {
        var page = await _cashierAppService.GetCashiersAsync(Request(paged: true));
        // Replacing the collection raises one change for CashierList instead of one per row.
        CashierList = new ObservableCollection<GetCashierDto>(page.Items);
        // Totals come from the server count; the second value is the number of rows on this page.
        UpdatePagingTotals(page.TotalCount, CashierList.Count);
        // The cards are refreshed after every list load, so a filter or search change updates
        // both.
        await LoadAmountsAsync();
    }

    /// <summary>The cards: totals by type over the filtered movements, and the cash position.</summary>
    private async Task LoadAmountsAsync()
    {
        var totals = await _cashierAppService.GetTotalsByTypeAsync(Request(paged: false));
        // GetValueOrDefault yields 0 for a type with no movements under the filter.
        InMoneyAmount = totals.GetValueOrDefault(TransactionType.In);
        OutMoneyAmount = totals.GetValueOrDefault(TransactionType.Out);
        DebtMoneyAmount = totals.GetValueOrDefault(TransactionType.Debt);
        // The overall balance uses only the filter's date range, not its other criteria or the
        // search text.
        OverallBalanceAmount = await _cashierAppService.GetOverAllBalance(Filter?.StartDate, Filter?.EndDate);
        // The cash and bank position ignores the filter entirely.
        var position = await _cashPosition.GetPositionAsync();
        CashBalanceAmount = position.Cash;
        BankBalanceAmount = position.Bank;
    }

    private async Task ShowAddCashierViewAsync(TransactionType type)
    {
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            var viewModel = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
            viewModel.PageName = "AddNewCashier";
            viewModel.SelectedTransactionType = type;
            // A null result means the panel was cancelled, so no reload.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync(viewModel, false, false) is null) return;
            await LoadData();
        }
        finally { _navigationLock.Release(); }
    }

    private async Task EditCashierAsync(GetCashierDto cashier)
    {
        // The DTO is mapped to CashierLocal and passed to the add panel, which opens here under
        // the edit page name.
        var viewModel = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>(ObjectMapper.Map<CashierLocal>(cashier));
        viewModel.PageName = "EditCashier";
        if (await SlidingContentService.Instance.OpenSlidingContentAsync(viewModel, false, false) is not null)
            await LoadData();
    }

    /// <summary>
    /// A movement that settles a supplier invoice is not deleted here, as on its own page.
    /// </summary>
    private async Task DeleteCashierAsync(GetCashierDto cashier)
    {
        // The check runs before the delete; when a settlement is found, a localized error is shown
        // and nothing is deleted.
        if (await _cashierAppService.SupplierSettlementDueOfAsync(cashier.Id) is not null)
        {
            DisplayError(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["CashierIsSupplierSettlement"], 6);
            return;
        }
        await _cashierAppService.DeleteAsync(cashier.Id);
    }

    private async Task ConfirmAsync(GetCashierDto cashier, Func<GetCashierDto, Task> action)
    {
        // Outside a classic desktop lifetime there is no main window to own the dialog, so nothing
        // happens.
        if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            return;
        // The action is handed to the confirmation view model rather than run here.
        var confirmation = new CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationViewModel(() => action(cashier),
            CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["AreYouSureYouWantToDelete"]);
        var dialog = new CytaVex.Apps.MVVM.Controls.Views.ConfirmationWindow { DataContext = confirmation };
        // The list reloads only when the dialog returns a non-null result.
        if (await dialog.ShowDialog<CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationViewModel>(desktop.MainWindow) is not null)
            await LoadData();
    }

    private async Task SetChequeStatusAsync(GetCashierDto cashier, ChequeStatus status)
    {
        await ApplicationServiceProvider.CreatePerCallService<IChequeService>().SetStatusAsync(cashier.Id, status);
        await LoadData();
    }

    private async Task OpenPanelAsync<T>() where T : class
    {
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            var panel = ApplicationServiceProvider.CreateInstance<T>();
            // Tool panels open with the service's default options, unlike the add and edit panels.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync(panel) is not null)
                await LoadData();
        }
        finally { _navigationLock.Release(); }
    }

    /// <summary>Exports every movement the filter keeps, not only the page on screen.</summary>
    private async Task ExportAsync()
    {
        try
        {
            // An unpaged request, so the file holds every movement the search and filter keep.
            var all = await _cashierAppService.GetCashiersAsync(Request(paged: false));
            // The file name carries the day's date; the header order matches the value order in
            // each row, and a movement without a project gives a null Projet cell.
            await CsvExporter.ExportAsync(
                $"caisse-{DateTime.Now:yyyyMMdd}.csv",
                ["Date", "Montant", "Type", "Nature", "Tiers", "Bien", "Projet", "Commentaire"],
                all.Items.Select(c => (IReadOnlyList<object?>)new object?[]
                    { c.Date, c.Amount, c.TransactionType, c.CashierType, c.EntityName, c.PropertyName, c.Project?.Name, c.Comment }));
        }
        catch (Exception ex)
        {
            // Failures are shown as an error on the page rather than thrown from the command.
            DisplayError(ex.Message);
        }
    }
}
