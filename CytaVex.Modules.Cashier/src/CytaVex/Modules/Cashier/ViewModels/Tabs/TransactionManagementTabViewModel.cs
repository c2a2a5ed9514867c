/*
 * Drives a paged list of cashier transactions. It loads pages from the cashier service, keeps four
 * running totals, and opens sliding panels or dialogs to add, edit, view, delete and print
 * entries. The constructor wires the commands and starts InitializeAsync. That method subscribes
 * to page changes, row selection and the in/out duration indexes. LoadData records the filter,
 * requests one page, replaces CashierList and the pagination state, then refreshes the totals. The
 * actions share _isGoingToOverView and do nothing while an overview opening is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.Dependency;
using Abp.Domain.Entities;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;
using DynamicData;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Controls.Views;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.Services.Printing;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Clients;
using cytaVex.Clients.Dtos;
using cytaVex.Configuration.Dto;
using cytaVex.Enums;
using cytaVex.Helper.EnumMapper;
using cytaVex.Print;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using cytaVex.Modules.Cashier.Models;
using IScreen = ReactiveUI.IScreen;

namespace cytaVex.Modules.Cashier.ViewModels.Tabs;

/// <summary>
/// Satisfies ILazyLoaderViewModel through IsLoaded, LoadedEvent and Loaded, which bracket each load
/// with false and then true.
/// </summary>
public class TransactionManagementTabViewModel : ViewModelBase, ILazyLoaderViewModel
{
    private readonly IScreen HostScreen;
    private readonly IPrintService _printService;
    private readonly ICashierAppService _cashierAppService;
    /// <summary>
    /// Total number of matching entries from the last page result. It drives TotalPages and the
    /// TotalItems text.
    /// </summary>
    private int OverAllCount;
    /// <summary>
    /// True while the overview panel call is awaited. It blocks a second overview and makes add,
    /// edit, delete and print return at once.
    /// </summary>
    private bool _isGoingToOverView;
    /// <summary>
    /// Filter passed to the most recent LoadData. Null means unfiltered. Page changes pass it back
    /// in so paging keeps the same filter.
    /// </summary>
    private CashierFilterLocal? _appliedFilter;
    public TransactionManagementTabViewModel(ICashierAppService cashierAppService, IPrintService printService, IScreen screen = null)
    {
        HostScreen = screen;
        _cashierAppService = cashierAppService;
        _printService = printService;
        CashierLocal = new CashierLocal();
        // Pages are 1-based, because LoadData skips (CurrentPage - 1) * PageSize entries.
        CurrentPage = 1;
        CashierFilterLocal = new CashierFilterLocal();
        // Both indexes are cast to DurationFilterTypes when the in and out amounts are fetched.
        SelectedInMoneyViewModeIndex = 2;
        SelectedOutMoneyViewModeIndex = 2;
        FilterCashierVm = new FilterCashierViewModel(this);
        SortCashierVm = new SortCashierPopupViewModel(this);
        AddNewCashierCommand = ReactiveCommand.CreateFromTask(async _ =>
        {
            await ShowAddEditCashierView("AddNewCashier", TransactionType.Input);
        });
        AddNewCashierDeCommand = ReactiveCommand.CreateFromTask(async _ =>
        {
            await ShowAddEditCashierView("AddNewCashier", TransactionType.Output);
        });
        
        // Maps the row DTO to CashierLocal and opens the shared add/edit panel. No type is passed,
        // so SelectedTransactionType is left as the panel sets it.
        EditCashierCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(async x =>
        {
            const string pageName = "EditCashier";
            var cashier = this.ObjectMapper.Map<CashierLocal>(x);
            await ShowAddEditCashierView(pageName, cashier: cashier);
        });
        
        DeleteCashierCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(DeleteCashierCommandMethod);

        PrintCashierCommand = ReactiveCommand.CreateFromTask<GetCashierDto>(PrintCashierCommandMethod);
         NextPageCommand = ReactiveCommand.Create(NextPage);
         PreviousPageCommand = ReactiveCommand.Create(PreviousPage);

         // The constructor cannot await, so initialization starts here and runs on past
         // construction. A fault from it marks the tab loaded and goes to ReactiveUI's exception
         // handler on the UI thread.
         InitializeAsync().ContinueWith(t =>
         {
             if (t.Exception != null)
             {
                 var ex = t.Exception.Flatten();
                 Dispatcher.UIThread.Post(() =>
                 {
                     Loaded(true);
                     RxApp.DefaultExceptionHandler.OnNext(ex);
                 });
             }
         }, TaskScheduler.Default);
    }

    /// <summary>
    /// Loaded(false) is raised before the subscriptions. WhenAnyValue emits the current value as
    /// soon as it is subscribed, so the CurrentPage subscription starts a first unfiltered
    /// LoadData, and the duration subscriptions fetch their amounts right away. Loaded(true) comes
    /// only after the totals and the filter names are loaded.
    /// </summary>
    public async Task InitializeAsync()
    {

        Loaded(false);
        // Keeps the navigation flags and label in step with either value. For example, page 2 with
        // 5 total pages shows "2 of 5".
        this.WhenAnyValue(x=> x.CurrentPage, x=>x.TotalPages).Subscribe(_ =>
        {
            UpdatePageNavigationStatus();
            PaginationText = $"{CurrentPage} of {TotalPages}";
        });

        // LoadData is started without being awaited. It reuses _appliedFilter so that a filtered
        // view stays filtered across pages.
        this.WhenAnyValue(x => x.CurrentPage).Subscribe(a =>
        {
            LoadData(_appliedFilter);
        });

        // WhereNotNull is needed because the reset to null below fires this observable again.
        // Clearing the selection after the panel call lets the same row be chosen again.
        this.WhenAnyValue(x => x.SelectedCashier)
            .WhereNotNull()
            .Subscribe(async _ =>
            {
                if(_isGoingToOverView) return;
                _isGoingToOverView = true;

                await SlidingContentService.Instance.OpenSlidingContentAsync<CashierOverviewViewModel>(
                    new CashierOverviewViewModel(SelectedCashier), false, false);

                SelectedCashier = null;
                _isGoingToOverView = false;
            });


        // Refetches only the in amount whenever its duration index changes. The other totals are
        // refreshed by CalculateAmounts.
        this.WhenAnyValue(x => x.SelectedInMoneyViewModeIndex).Subscribe(async _ =>
        {
            InMoneyAmount = await _cashierAppService.GetInMoneyAmount((DurationFilterTypes)SelectedInMoneyViewModeIndex);

        });

        this.WhenAnyValue(x => x.SelectedOutMoneyViewModeIndex).Subscribe(async _ =>
        {
            OutMoneyAmount = await _cashierAppService.GetOutMoneyAmount((DurationFilterTypes)SelectedOutMoneyViewModeIndex);
        });
        await CalculateAmounts();

        await LoadCategoriesInfo();
        
        
        Loaded(true);
    }

    [Reactive] public int SelectedInMoneyViewModeIndex { get; set; }

    [Reactive] public int SelectedOutMoneyViewModeIndex { get; set; }

    [Reactive] public double OverallBalanceAmount { get; set; }
    [Reactive] public double InMoneyAmount { get; set; }
    [Reactive] public double OutMoneyAmount { get; set; }
    [Reactive] public double DebtMoneyAmount { get; set; }

    [Reactive] public ObservableCollection<GetCashierDto> CashierList { get; set; }

    [Reactive] public PagedResultDto<GetCashierDto> PagedResultCashiersList { get; set; }
    [Reactive] public CashierLocal CashierLocal { get; set; }

    [Reactive] public string PaginationText { get; set; }

    [Reactive] public int TotalPages { get; set; }

    [Reactive]
    public bool CanGoToNextPage { get; set; }

    [Reactive]
    public bool CanGoToPreviousPage { get; set; }
    [Reactive] public int CurrentPage { get; set; }

    [Reactive] public string TotalItems { get; set; }

    [Reactive] public PagedResultDto<GetClientDto> PagedResultClientList { get; set; }

    [Reactive] public CashierFilterLocal CashierFilterLocal { get; set; }

    [Reactive] public GetCashierDto SelectedCashier { get; set; }
    [Reactive] public FilterCashierViewModel FilterCashierVm { get; set; }

    [Reactive] public SortCashierPopupViewModel SortCashierVm { get; set; }

    /// <summary>
    /// A plain property, so bindings do not see changes. Listeners rely on LoadedEvent instead.
    /// </summary>
    public bool IsLoaded { get; set; }

    public event EventHandler<bool> LoadedEvent;

    public void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    public ICommand AddNewCashierCommand { get; }
    public ICommand AddNewCashierDeCommand { get; }

    public ICommand EditCashierCommand { get; }

    public ICommand DeleteCashierCommand { get; }

    public ICommand CashierDetailPageCommand { get; }

    public ICommand FilterCashierPageCommand { get; }

    public ICommand NextPageCommand { get; }

    public ICommand PreviousPageCommand { get; }
    public ICommand PrintCashierCommand { get; }

    /// <summary>
    /// Fills the filter popup's cashier-name choices from the cashier name service.
    /// </summary>
    private async Task LoadCategoriesInfo()
    {
        var items = await ApplicationServiceProvider.CashierNameAppService.GetAllCashierNameDto();
        await FilterCashierVm.SetCashierNames(items);
    }
    /// <summary>
    /// A null result from the panel means it closed without a change, so nothing is reloaded. Any
    /// other result reloads the current page with no filter.
    /// </summary>
    private async Task ShowAddEditCashierView(string pageName, TransactionType? type = null, CashierLocal? cashier = null)
    {
        if (_isGoingToOverView) return;
        var t = new AddCashierViewModel(cashier){PageName = pageName};
        if (type.HasValue) t.SelectedTransactionType = type.Value;
        var b = await SlidingContentService.Instance.OpenSlidingContentAsync<AddCashierViewModel>(t, false, false);
        if(b == null) return;
        LoadData();
    }
    /// <summary>
    /// The dialog view model receives a callback that performs the delete. The dialog needs a
    /// classic desktop lifetime for its owner window; without one the method returns with no dialog
    /// shown. A null dialog result skips the reload.
    /// </summary>
    private async Task DeleteCashierCommandMethod(GetCashierDto cashierDto)
    {
        if (_isGoingToOverView) return;
        
           var deleteViewModel = new DeleteWindowViewModel(() => DeleteCashier(cashierDto), null, true);
           var deleteWindow = new DeleteWindow
           {
               DataContext = deleteViewModel
           };
           var desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
           if(desktop is null) return;

           var result = await deleteWindow.ShowDialog<DeleteWindowViewModel>(desktop.MainWindow);
           if(result == null) return;
        
        LoadData();
    }
    /// <summary>
    /// Entries whose TransactionType is the enum default are not printed. Input, Output and Debt
    /// each pick a matching invoice template, and any other value throws
    /// ArgumentOutOfRangeException. Company settings are fetched again on every print.
    /// </summary>
    private async Task PrintCashierCommandMethod(GetCashierDto cashierDto)
    {
        if (_isGoingToOverView) return;

        if (cashierDto.TransactionType != default(TransactionType))
        {
            var templateType = cashierDto.TransactionType switch
            {
                TransactionType.Input => PrintTemplateType.InvoiceR,
                TransactionType.Output => PrintTemplateType.InvoiceF,
                TransactionType.Debt => PrintTemplateType.InvoiceDebt,
                _ => throw new ArgumentOutOfRangeException()
            };
                    
            var settings = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
            await _printService.Print(templateType,
                ModuleType.Credit, cashierDto, settings);
        }
    }
    /// <summary>
    /// Without a filter the request carries only paging. Page changes keep the last applied filter;
    /// reloads after add, edit or delete query unfiltered.
    /// </summary>
    public async Task LoadData(CashierFilterLocal? filterLocal = null)
    {
        // Stored before the request so that later page moves repeat this filter, including a null
        // one.
        _appliedFilter = filterLocal;
        Loaded(false);
        // For example, with a PageSize of 10, page 3 skips 20 entries and takes 10.
        var pagedReq = new PagedCashierResultRequestDto
        {
            MaxResultCount = PageSize,
            SkipCount = (CurrentPage - 1) * PageSize
        };
        
        if (filterLocal is not null)
        {
            pagedReq.CashierType = filterLocal.CashierType;
            pagedReq.TransactionType = filterLocal.TransactionType;
            pagedReq.EntityType = filterLocal.EntityType;
            pagedReq.StartDate = filterLocal.StartDate;
            pagedReq.EndDate = filterLocal.EndDate;
            // Stays null when no cashier name is chosen, so the request is not narrowed by name.
            pagedReq.CashierNameId = filterLocal.CashierName?.Id;
        }

        PagedResultCashiersList = await _cashierAppService.GetPagedResult(pagedReq);

        // On a null result, the list and the pagination state keep their previous values, but the
        // totals are still refreshed.
        if (PagedResultCashiersList is not null)
        {
            CashierList = new ObservableCollection<GetCashierDto>(PagedResultCashiersList.Items);
            OverAllCount = PagedResultCashiersList.TotalCount;
            // Rounds up. For example, 23 entries with a page size of 10 give 3 pages. Zero entries
            // give 0 pages, which disables both the next and previous buttons.
            TotalPages = (int)Math.Ceiling((double)OverAllCount / PageSize);
            TotalItems = $"Showing Results {CashierList.Count} of {OverAllCount}";
            UpdatePageNavigationStatus();
        }

        await CalculateAmounts();
        Loaded(true);
    }
    /// <summary>
    /// The guard keeps CurrentPage within 1 to TotalPages.
    /// </summary>
    private void NextPage()
    {
        if (CanGoToNextPage)
        {
            CurrentPage++;
            LoadData(_appliedFilter);
        }
        
    }

    private void PreviousPage()
    {
        if(CanGoToPreviousPage)
        {
            CurrentPage--;
            LoadData(_appliedFilter);
        }
        
    }

    /// <summary>
    /// Fetches the overall balance, the in and out amounts for the selected durations, and the debt
    /// balance, one after another.
    /// </summary>
    private async Task CalculateAmounts()
    {
        OverallBalanceAmount = await _cashierAppService.GetOverAllBalance();
        InMoneyAmount = await _cashierAppService.GetInMoneyAmount((DurationFilterTypes)SelectedInMoneyViewModeIndex);
        OutMoneyAmount = await _cashierAppService.GetOutMoneyAmount((DurationFilterTypes)SelectedOutMoneyViewModeIndex);
        DebtMoneyAmount = await _cashierAppService.GetOverAllDebtBalance();
    }

    /// <summary>
    /// Next is allowed only below TotalPages and previous only above page 1. With TotalPages at 0,
    /// both flags are false.
    /// </summary>
    private void UpdatePageNavigationStatus()
    {
        CanGoToNextPage = CurrentPage < TotalPages;
        CanGoToPreviousPage = CurrentPage > 1;
    }

    /// <summary>
    /// Resolves the cashier service from the container rather than using the injected field. The
    /// audit log is written only after DeleteAsync completes; if it throws, no log is written.
    /// </summary>
    private async Task DeleteCashier(GetCashierDto cashier)
    {
        var service = IocManager.Instance.Resolve<ICashierAppService>();
        await service.DeleteAsync(cashier);
        
        ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Cashier","Cashier.Cashier.Service");

    }

    /// <summary>
    /// Sorts only the entries already on the current page, in memory, and leaves the server paging
    /// unchanged. An unlisted sort type keeps the current order but still swaps in a new
    /// collection.
    /// </summary>
    public async Task SortCashiers(SortType sortType)
    {
        IEnumerable<GetCashierDto> temp;
        switch (sortType)
        {
            case SortType.AmountIncreasing:
                temp = CashierList.OrderBy(cashier => cashier.Amount);
                break;
            case SortType.AmountDecreasing:
                temp = CashierList.OrderByDescending(cashier => cashier.Amount);
                break;
            case SortType.DateAscending:
                temp = CashierList.OrderBy(cashier => cashier.Date);
                break;
            case SortType.DateDescending:
                temp = CashierList.OrderByDescending(cashier => cashier.Date);
                break;
            default:
                temp = CashierList;
                break;
        }
        CashierList = new ObservableCollection<GetCashierDto>(temp);
    }
}
