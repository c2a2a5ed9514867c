/*
 * Drives a paged supplier list. It fetches one page at a time from ISupplierAppService, exposes it
 * as SupplierList with pagination text and next/previous flags, and starts background loading of
 * profile pictures for that page. Add, edit and overview screens open through
 * SlidingContentService and reload the page when they return a result. Deletion goes through the
 * ShowDialogDelete interaction, which DoShowDeleteDialogAsync serves with a DeleteWindow.
 * CurrentPage is the central state: any change to it reloads data and recomputes the navigation
 * flags and PaginationText.
 */
using Abp.Application.Services.Dto;
using AutoMapper;
using cytaVex.apps.Module.Suppliers.Models;
using cytaVex.apps.Module.Suppliers.ViewModels.Overview;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Controls.Views;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.Helpers;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.ReactiveUI;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using cytaVex.Files;
using Avalonia.Controls;
using cytaVex.Users;
using Avalonia.Svg;
using Avalonia.Platform;

namespace cytaVex.apps.Module.Suppliers.ViewModels;

public class SupplierListViewModel : ViewModelBase, IRoutableViewModel
{
    /// <summary>
    /// The route segment is the first five characters of a fresh GUID, so each instance gets its
    /// own segment rather than a fixed name.
    /// </summary>
    public string UrlPathSegment { get; } = Guid.NewGuid().ToString().Substring(0, 5);
    public SupplierListViewModel(ISupplierAppService supplierAppService, IScreen screen = null!)
    {
        _supplierAppService = supplierAppService;

        HostScreen = screen;
        ShowDialog = new Interaction<AddSupplierViewModel, AddSupplierViewModel>();
        ShowDialogEdit = new Interaction<EditDocumentViewModel, EditDocumentViewModel>();
        ShowDialogDelete = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel>();
        AddNewSupplierCommand = ReactiveCommand.CreateFromTask<object>(async (obj)=>
        {
            // Every command handler and the selection handler return at once while
            // _isGoingToOverView is set.
            if (_isGoingToOverView) 
                return;
            
            var newSupplierVm = new AddSupplierViewModel(null) { PageName= "AddNewSupplier" };
            AddSupplierViewModel result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddSupplierViewModel>(newSupplierVm);
            // A null result means the sliding page closed without a result, so the current page is
            // kept and nothing is reloaded.
            if(result == null)
                return;
            
            LoadData();
        });
        EditSupplierCommand = ReactiveCommand.CreateFromTask<GetSupplierDto>(async (x) =>
        {
            if (_isGoingToOverView)
                return;

            // Adding and editing share AddSupplierViewModel; a null id opens it for a new
            // supplier, a supplier id opens it for that supplier.
            var editSupplierVm = new AddSupplierViewModel(x.Id) { PageName = "EditSupplier" };
            AddSupplierViewModel result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddSupplierViewModel>(editSupplierVm);
            if(result == null)
                return;
            
            LoadData();
        });
        DeleteSupplierCommand = ReactiveCommand.CreateFromTask<GetSupplierDto>(async (x) =>
        {
            if (_isGoingToOverView)
                return;

            // The delete itself runs as the dialog's callback. The list is reloaded by
            // DoShowDeleteDialogAsync after the window closes, not here.
            var dialog = new DeleteWindowViewModel(() => DeleteSupplier(x), autoClose: true);
            var result = await ShowDialogDelete.Handle(dialog);
        });
        NextPageCommand = ReactiveCommand.Create(NextPage);
        PreviousPageCommand = ReactiveCommand.Create(PreviousPage);
        SortSupplierVm = new SortSupplierPopupViewModel(this);
        SupplierLocal = new SupplierLocal();
        // Set before the subscriptions below. WhenAnyValue emits the current value on subscribe,
        // so the CurrentPage subscription performs the first load of page 1, and PaginationText
        // gets its first value.
        CurrentPage = 1;

        this.WhenAnyValue(x => x.SelectedSupplier)
            .WhereNotNull()
            .Subscribe(async (_) =>
            {
                if (_isGoingToOverView)
                    return;
            
                // The overview works on a Supplier entity, so the selected row's DTO is mapped
                // through ObjectMapper first.
                var customerOverviewVm = new SupplierOverviewViewModel(ObjectMapper.Map<Supplier>(SelectedSupplier), HostScreen);
                var result = await SlidingContentService.Instance.OpenSlidingContentAsync<SupplierOverviewViewModel>(customerOverviewVm, false, true);
                // Clearing the selection lets the same row be picked again, because WhenAnyValue
                // only emits on change. WhereNotNull drops the null this produces.
                SelectedSupplier = null;
                if(result == null)
                    return;
            
                LoadData();
            });        
        
        // Runs whenever either value changes, keeping the flags and the "page of total" text in
        // step after a load or a page change.
        this.WhenAnyValue(x => x.CurrentPage, x => x.TotalPages)
            .Subscribe((_) => 
            {
                UpdatePageNavigationStatus();
                PaginationText = $"{CurrentPage} of {TotalPages}";
            });

        this.WhenAnyValue(x => x.CurrentPage)
           .Subscribe(_ => LoadData());
    }
    
    #region Properties

    // Fields 
    private readonly ISupplierAppService _supplierAppService;
    /// <summary>
    /// Total number of suppliers across all pages, as reported by the last successful load.
    /// </summary>
    private int OverAllCount = 0;
    private bool _isGoingToOverView = false;
    
    // Observables
    [Reactive] public SortSupplierPopupViewModel SortSupplierVm { get; set; }
    [Reactive] public PagedResultDto<GetSupplierDto> PagedResultSupplierList { get; set; }
    [Reactive] public SupplierLocal SupplierLocal { get; set; }

    // Interactions
    public Interaction<AddSupplierViewModel, AddSupplierViewModel> ShowDialog { get; }
    public Interaction<EditDocumentViewModel, EditDocumentViewModel> ShowDialogEdit { get; }
    public Interaction<DeleteWindowViewModel, DeleteWindowViewModel> ShowDialogDelete { get; }
    
    [Reactive]
    public ObservableCollection<GetSupplierDto> SupplierList { get; set; }

    public IScreen HostScreen { get; }

    [Reactive]
    public GetSupplierDto SelectedSupplier { get; set; }

    [Reactive]
    public string PaginationText { get; set; }

    [Reactive]
    public int TotalPages { get; set; }

    [Reactive]
    public bool CanGoToNextPage { get; set; }

    [Reactive]
    public bool CanGoToPreviousPage { get; set; }

    [Reactive]
    public int CurrentPage { get; set; }

    [Reactive]
    public string TotalItems { get; set; }
    
    public ICommand AddNewSupplierCommand { get; }
    public ICommand EditSupplierCommand { get; }
    public ICommand DeleteSupplierCommand { get; }
    public ICommand SupplierDetailPageCommand { get; }
    public ICommand NextPageCommand { get; }
    public ICommand PreviousPageCommand { get; }

    #endregion

    #region Dialog-Url-Handling-Dialog

    /// <summary>
    /// Handler for the ShowDialogDelete interaction. It shows a modal DeleteWindow bound to the
    /// interaction's view model and returns that view model as the output.
    /// </summary>
    public async Task DoShowDeleteDialogAsync(IInteractionContext<DeleteWindowViewModel, DeleteWindowViewModel> interaction)
    {
        var dialog = new DeleteWindow
        {
            DataContext = interaction.Input
        };
        // Without a classic desktop lifetime there is no main window to own the modal, so no
        // window is shown.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var result = await dialog.ShowDialog<DeleteWindowViewModel>(desktop.MainWindow!);
        interaction.SetOutput(result);
        // Reloads after the window closes, so a deletion done by the dialog's callback is
        // reflected in the list.
        LoadData();
    }
    
    #endregion

    #region Functions
    
    /// <summary>
    /// async void, so callers cannot await it. It is started from commands and subscriptions, and
    /// the busy indicator is switched off in finally whatever the outcome.
    /// </summary>
    private async void LoadData()
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        try
        {
            // On the first load no export format is chosen yet, so CSV becomes the default, with
            // its name and icon.
            if (string.IsNullOrEmpty(SelectedExportName))
                await ExportAs("CSV");

            // Example: page 3 with a PageSize of 10 skips 20 records and asks for the next 10.
            var input = new PagedSupplierResultRequestDto
            {
                MaxResultCount = PageSize,
                SkipCount = (CurrentPage - 1) * PageSize,
            };
            PagedResultSupplierList = await _supplierAppService.GetAllAsync(input);
            if(PagedResultSupplierList is not null)
            {
                SupplierList = new ObservableCollection<GetSupplierDto>(PagedResultSupplierList.Items);
                OverAllCount = PagedResultSupplierList.TotalCount;
                // Example: 25 suppliers with a PageSize of 10 gives ceil(2.5) = 3 pages. With 0
                // suppliers TotalPages is 0 and both navigation flags become false.
                TotalPages = (int)Math.Ceiling(OverAllCount / (double)PageSize);
                TotalItems = $"Showing Results {SupplierList.Count} of {OverAllCount}";
                // Not awaited. Pictures arrive in the background after the list is shown.
                LazyLoadSupplierInfos();
                UpdatePageNavigationStatus();
            }
        }
        catch (Exception ex)
        {
            // A failed load keeps the previous page; being async void, it must not let the
            // exception escape.
            Console.WriteLine(ex.Message);
        }
        finally
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    private void NextPage()
    {
        // Changing CurrentPage also fires the CurrentPage subscription in the constructor, which
        // calls LoadData as well.
        if (CanGoToNextPage)
        {
            CurrentPage++;
            LoadData();
        }
    }

    private void PreviousPage()
    {
        if (CanGoToPreviousPage)
        {
            CurrentPage--;
            LoadData();
        }
    }

    private void UpdatePageNavigationStatus()
    {
        // Example: on page 3 of 3, next is disabled and previous is enabled.
        CanGoToNextPage = CurrentPage < TotalPages;
        CanGoToPreviousPage = CurrentPage > 1;
    }

    /// <summary>
    /// Removes the supplier first, then its supplier projects and cash entries by supplier id. It
    /// then raises the supplier-list notification and writes an audit log entry.
    /// </summary>
    private async Task DeleteSupplier(GetSupplierDto supplier)
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        await _supplierAppService.DeleteAsync(supplier);
        await ApplicationServiceProvider.SupplierProjectAppService
            .RemovedSupplierProjectsBySupplierIdAsync(supplier.Id);
        await ApplicationServiceProvider.CashierAppService.RemovedSupplierCashByClientIdAsync(supplier.Id);
        ServiceNotifications.Instance.RaiseSuppliersListUpdate();
        ApplicationServiceProvider.UserAppService.SaveAuditLogs("Delete Supplier", "Supplier.Supplier.Service");
        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
    }
    
    /// <summary>
    /// Sorts only the page currently in SupplierList, in memory; other pages are not consulted.
    /// </summary>
    public async Task SortSuppliers(SortType sortType)
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        // Name sorts order by first name and then last name. Any other sort type keeps the current
        // order.
        IEnumerable<GetSupplierDto> sortedOrders = sortType switch
        {
            SortType.NameAscending => SupplierList.OrderBy(supplier => supplier.FirstName).ThenBy(supplier => supplier.LastName),
            SortType.NameDescending => SupplierList.OrderByDescending(supplier => supplier.FirstName).ThenByDescending(supplier => supplier.LastName),
            SortType.PaymentIncreasing => SupplierList.OrderBy(supplier => supplier.Payment),
            SortType.PaymentDecreasing => SupplierList.OrderByDescending(supplier => supplier.Payment),
            _ => SupplierList
        };
        // Materialises the deferred query before replacing SupplierList, so the [Reactive]
        // property raises a change and the view rebinds.
        SupplierList = new ObservableCollection<GetSupplierDto>(sortedOrders);
        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
    }
    
    /// <summary>
    /// Loads profile pictures for suppliers on the current page that have a ProfilePictureId. The
    /// work is split into at most four batches, each run on the thread pool; nothing awaits the
    /// resulting tasks.
    /// </summary>
    private async Task LazyLoadSupplierInfos()
    {
        if (!SupplierList.Any())
            return;

        var suppliersWithProfilePicture = SupplierList
            .Where(client => client?.ProfilePictureId != null)
            .ToList();
        // Example: 10 suppliers with pictures gives ceil(10 / 4.0) = 3 per batch, so indexes fall
        // into groups 0 to 3, sized 3, 3, 3 and 1. With none, GroupBy sees no elements and never
        // divides by the zero batch size.
        var batchSize = (int)Math.Ceiling(suppliersWithProfilePicture.Count / 4.0);

        var tasks = suppliersWithProfilePicture
            .Select((client, index) => new { client, index })
            .GroupBy(x => x.index / batchSize)
            .Take(4)
            .Select(g => g.Select(x => x.client).ToList())
            .Select((batch) => Task.Run(async () =>
                await Task.WhenAll(batch.Select(async (supplier) =>
                    await Task.Run(async () =>
                    {
                        try 
                        {
                            // Each supplier's file is fetched and decoded on a worker thread. Only
                            // the property assignments are posted to the UI thread, because bound
                            // properties are updated there.
                            var image = await ApplicationServiceProvider.FilesService.GetFile(supplier.ProfilePictureId.Value);
                            var bitmap = new Bitmap(StreamBytesConvert.ToStream(image.Content));
                            Dispatcher.UIThread.Post(() =>
                            {
                                supplier.ProfilePicture = bitmap;
                                supplier.IsProfilePictureLoaded = true;
                            });
                        } 
                        catch (Exception e) { }
                    })
                ))
            ))
            .ToList();
    }
    
    [Reactive] public SvgImage SelectedExportIcon { get; set; }
    [Reactive] public string SelectedExportName { get; set; }
    [Reactive] public bool IsExportPopupToggle { get; set; }
    
    public ReactiveCommand<Unit, Unit> ExportCommand => ReactiveCommand.CreateFromTask(Export);
    private async Task Export()
    {
    }

    public ReactiveCommand<string, Unit> ExportAsCommand => ReactiveCommand.CreateFromTask<string>(ExportAs);
    /// <summary>
    /// Records the chosen format, loads its embedded SVG icon, and closes the export popup. Any
    /// format other than CSV or PDF leaves the icon null.
    /// </summary>
    private async Task ExportAs(string asType)
    {
        SelectedExportName = asType;
        var icon = asType switch
        {
            "CSV" => SvgSource.Load(AssetLoader.Open(new Uri("avares://cytaVex.apps.MVVM/Assets/csv_icon.svg"))),
            "PDF" => SvgSource.Load(AssetLoader.Open(new Uri("avares://cytaVex.apps.MVVM/Assets/pdf_icon.svg"))),
            _ => default,
        };
        SelectedExportIcon = icon switch
        {
            not null => new() { Source = icon },
            _ => null,
        };
        
        IsExportPopupToggle = false;
    }
    #endregion
}
