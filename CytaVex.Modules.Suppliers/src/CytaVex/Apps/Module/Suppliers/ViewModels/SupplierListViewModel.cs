/*
 * Shows one page of suppliers at a time, filtered by search text, a "mine" toggle, a category and
 * a sort, and fills owner names and profile pictures in after the page appears. Changing the
 * search (debounced by 300 ms), the toggle or the category resets to page 1 and reloads. Every
 * reload goes through LoadData, which queues loads one after another. Add, edit, delete and
 * open-overview share a second one-slot lock that is tried without waiting, so a click made while
 * another of these panels or dialogs is open is dropped. A panel that returns a result triggers a
 * reload.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Module.Suppliers.Models;
using CytaVex.Collaboration;
using CytaVex.Cashiers;
using CytaVex.Files;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Users;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CytaVex.Domain;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using CytaVex.Authorization;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Threading;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Models;

namespace CytaVex.Apps.Module.Suppliers.ViewModels;

public class SupplierListViewModel : PagedListViewModelBase, IRoutableViewModel
{
    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Supplier" };
    /// <summary>
    /// Items of the last page fetched. SupplierList wraps these same DTO objects, so owner names
    /// that LoadOwnersAsync writes here appear in the displayed rows.
    /// </summary>
    private List<GetSupplierDto> _loadedSuppliers = new();
    /// <summary>
    /// One slot taken with WaitAsync(0), which returns false at once when the slot is held, so
    /// overlapping navigation is ignored rather than queued.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    private readonly ISupplierAppService _supplierAppService;
    private readonly ISupplierProjectAppService _supplierProjectAppService;
    private readonly ICashierAppService _cashierAppService;
    private readonly IUserAppService _userAppService;
    private readonly IFilesService _filesService;

    [Reactive] public string SearchText { get; set; } = "";
    [Reactive] public ObservableCollection<Category> CategoryFilters { get; set; } = new();
    [Reactive] public bool IsShowingMine { get; set; }
    [Reactive] public Category SelectedCategoryFilter { get; set; }

    /// <summary>
    /// On failure the error is logged and the previous filter list and selection stay as they were.
    /// </summary>
    private async Task LoadCategoryFiltersAsync()
    {
        try
        {
            var cats = await _supplierAppService.GetAllCategoriesAsync();
            var list = new ObservableCollection<Category>
            {
                new Category { Id = Guid.Empty, Name = LanguageLocalizer.Instance["All"] }
            };
            foreach (var c in cats.OrderBy(c => c.Name)) list.Add(c);
            CategoryFilters = list;
            // Selecting the added "All" entry changes SelectedCategoryFilter, which triggers a
            // reload through the constructor's subscription; LoadData queues that reload behind
            // any load already running.
            SelectedCategoryFilter = list[0];
        }
        catch (Exception ex) { AppLog.ForContext<SupplierListViewModel>().Error(ex, "Failed to load supplier categories"); }
    }

    private void ApplyCategoryFilter()
    {
        // Page 1 is set first so that a narrower filter does not ask for a page beyond its
        // results. The load is started but not awaited.
        CurrentPage = 1;
        _ = LoadData();
    }

    public SupplierListViewModel(
        ISupplierAppService supplierAppService,
        ISupplierProjectAppService supplierProjectAppService,
        ICashierAppService cashierAppService,
        IUserAppService userAppService,
        IFilesService filesService,
        IScreen? screen = null)
    {
        _supplierProjectAppService = supplierProjectAppService;
        _cashierAppService = cashierAppService;
        _userAppService = userAppService;
        _filesService = filesService;
        HostScreen = screen!;

        ShowDialog = new Interaction<AddSupplierViewModel, AddSupplierViewModel>();
        ShowDialogDelete = new Interaction<ConfirmationViewModel, ConfirmationViewModel>();

        AddNewSupplierCommand = ReactiveCommand.CreateFromTask(async (object obj) =>
        {
            // A null result means the panel was closed without saving, so no reload is done.
            if (!await _navigationLock.WaitAsync(0)) return;
            try
            {
                var vm = (AddSupplierViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddSupplierViewModel));
                vm.PageName = "AddNewSupplier";
                var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddSupplierViewModel>(vm);
                if (result == null) return;
                await LoadData();
            }
            finally
            {
                _navigationLock.Release();
            }
        });
        _supplierAppService = supplierAppService;
        EditSupplierCommand = ReactiveCommand.CreateFromTask<GetSupplierDto>(async (GetSupplierDto x) =>
        {
            if (!await _navigationLock.WaitAsync(0)) return;
            try
            {
                // The supplier id is passed to the new view model as a constructor argument; the
                // view model is the same one used for adding.
                var vm = (AddSupplierViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddSupplierViewModel), x.Id);
                vm.PageName = "EditSupplier";

                var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddSupplierViewModel>(vm);
                if (result == null) return;
                await LoadData();
            }
            finally
            {
                _navigationLock.Release();
            }
        });
        DeleteSupplierCommand = ReactiveCommand.CreateFromTask<GetSupplierDto>(async (GetSupplierDto x) =>
        {
            if (!await _navigationLock.WaitAsync(0)) return;
            try
            {
                // The delete runs only as the dialog's deleteTask. The navigation lock stays held
                // until ShowDialogDelete.Handle completes, which covers the whole dialog.
                var confirmDeleteDialog = new ConfirmationViewModel(
                        deleteTask: () => DeleteSupplier(x),
                        message: LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
                        actionType: ConfirmationNature.Negative);


                await ShowDialogDelete.Handle(confirmDeleteDialog);
            }
            finally
            {
                _navigationLock.Release();
            }
        });
        SupplierLocal = new Supplier();
        CurrentPage = 1;
        // Column set used by the base list class; the ids and labels are fixed in DeclareColumns.
        Columns = DeclareColumns();

        // Debounce search input, then APPLY + re-fetch.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(300))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
                // Skip(1) drops the value WhenAnyValue emits on subscription, so construction does
                // not load. Throttle waits for 300 ms without changes, so typing four quick
                // keystrokes gives one reload. ObserveOn brings the callback back to the UI thread
                // before CurrentPage changes.
                CurrentPage = 1;
                _ = LoadData();
            });

        // Unlike the search, the toggle is not throttled, so each change reloads at once.
        this.WhenAnyValue(x => x.IsShowingMine)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(mine =>
            {
                CurrentPage = 1;
                _ = LoadData();
            });

        this.WhenAnyValue(x => x.SelectedCategoryFilter)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplyCategoryFilter());

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        // WhereNotNull, together with SelectedSupplier being reset to null after the panel closes,
        // lets the same row open the overview again. This subscription is created each time
        // OnLoadAsync runs.
        this.WhenAnyValue(x => x.SelectedSupplier)
            .WhereNotNull()
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                // Without the view permission, a selection does nothing and stays selected.
                if (!CytaVex.Apps.MVVM.Converters.PermissionConverter.CheckPermission("Permissions.Suppliers.Suppliers.View")) return;

                if (!await _navigationLock.WaitAsync(0)) return;
                try
                {
                    // The overview works on a Supplier model mapped from the row DTO, not on the
                    // DTO itself.
                    var clientDto = ObjectMapper.Map<Supplier>(SelectedSupplier);
                    var clientOverviewViewModel = (SupplierOverviewViewModel)ApplicationServiceProvider.CreateInstance(typeof(SupplierOverviewViewModel), clientDto, HostScreen);

                    var result = await SlidingContentService.Instance.OpenSlidingContentAsync<SupplierOverviewViewModel>(clientOverviewViewModel, false, true, true, true);
                    // Reset before the result check, so it runs whether the panel was saved or
                    // dismissed.
                    SelectedSupplier = null!;

                    if (result == null)
                    {
                        return;
                    }

                    await LoadData();
                }
                finally
                {
                    _navigationLock.Release();
                }
            });

        // The screen has one database context: the categories, then the page, one after the other.
        await LoadCategoryFiltersAsync();
        await LoadData();
    }

    /// <summary>
    /// CompanyName is the only column marked required. Categories, Owner and Tags are marked not
    /// sortable.
    /// </summary>
    private static ListColumnSet DeclareColumns() => new(
        key: "Suppliers",
        columns: new[]
        {
            new ColumnOption(id: "CompanyName", label: "CompanyName", visible: true, required: true, sortable: true),
            new ColumnOption(id: "City", label: "City", visible: true, required: false, sortable: true),
            new ColumnOption(id: "Phone", label: "Phone", visible: true, required: false, sortable: true),
            new ColumnOption(id: "Categories", label: "Categories", visible: true, required: false, sortable: false),
            new ColumnOption(id: "Owner", label: "AssignmentOwner", visible: true, required: false, sortable: false),
            new ColumnOption(id: "Status", label: "Status", visible: true, required: false, sortable: true),
            new ColumnOption(id: "FollowUp", label: "FollowUp", visible: true, required: false, sortable: true),
            new ColumnOption(id: "Tags", label: "Tags", visible: true, required: false, sortable: false),
        });

    /// <summary>
    /// The getter builds a new command on every read.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportCommand => ReactiveCommand.CreateFromTask(Export);

    /// <summary>
    /// Exports only SupplierList, that is the page currently shown, not every matching supplier.
    /// The file name carries the local date as yyyyMMdd. Each row's four values are in the same
    /// order as the four headers.
    /// </summary>
    private async Task Export()
    {
        await CsvExporter.ExportAsync(
            fileName: $"fournisseurs-{DateTime.Now:yyyyMMdd}.csv",
            headers: new[] { "Entreprise", "Email", "Telephone", "Ville" },
            rows: SupplierList.Select(s => (IReadOnlyList<object>)new object[]
            {
                s.CompanyName, s.Email, s.Phone, s.CompanyCity,
            }));
    }



    [Reactive]
    public PagedResultDto<GetSupplierDto> PagedResultSupplierList { get; set; }

    [Reactive]
    public Supplier SupplierLocal { get; set; }

    public ReactiveUI.Interaction<AddSupplierViewModel, AddSupplierViewModel> ShowDialog { get; }
    public ReactiveUI.Interaction<ConfirmationViewModel, ConfirmationViewModel> ShowDialogDelete { get; }

    [Reactive]
    public ObservableCollection<GetSupplierDto> SupplierList { get; set; }
    /// <summary>
    /// The first five characters of a new Guid, so each instance gets its own short segment.
    /// </summary>
    public string UrlPathSegment { get; } = Guid.NewGuid().ToString().Substring(0, 5);
    public IScreen HostScreen { get; }

    [Reactive]
    public GetSupplierDto SelectedSupplier { get; set; }
    public ICommand AddNewSupplierCommand { get; }
    public ICommand EditSupplierCommand { get; }
    public ICommand DeleteSupplierCommand { get; }
    public ICommand SupplierDetailPageCommand { get; }
    /// <summary>
    /// The window is shown only under the classic desktop lifetime. If the returned view model is
    /// not confirmed, nothing reloads. A confirmed result or a null result (the window closed
    /// without one) reloads the page.
    /// </summary>
    public async Task DoShowDeleteDialogAsync(IInteractionContext<ConfirmationViewModel, ConfirmationViewModel> interaction)
    {
        var confirmationWindow = new ConfirmationWindow { DataContext = interaction.Input };
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var confirmation = await confirmationWindow.ShowDialog<ConfirmationViewModel?>(desktop.MainWindow);
            interaction.SetOutput(confirmation);
            if (confirmation != null && !confirmation.IsConfirmed) return;
            await LoadData();
        }
    }

    /// <summary>
    /// Paging from the base class takes the same queued path as filter changes.
    /// </summary>
    protected override Task LoadPageAsync() => LoadData();

    /// <summary>
    /// Unlike _navigationLock, this gate is awaited without a timeout, so loads wait their turn
    /// instead of being dropped.
    /// </summary>
    private readonly SemaphoreSlim _loadGate = new(1, 1);

    /// <summary>Loads started together (first load, category, search, paging) run one after another.
    /// A failed load shows the load error and leaves the loading state.</summary>
    private async Task LoadData()
    {
        await _loadGate.WaitAsync();
        try { await WhileLoadingAsync(LoadPageDataAsync); }
        finally { _loadGate.Release(); }
    }

    private async Task LoadPageDataAsync()
    {
        Loaded(isLoaded: false);

        // AssignedToUserId is set only while IsShowingMine is on. A null SearchText becomes an
        // empty keyword and surrounding spaces are trimmed. With no sort chosen, SortKey is null
        // and SortDescending is false.
        var request = new PagedSupplierResultRequestDto
        {
            MaxResultCount = PageSize,
            SkipCount = PageSkipCount,
            AssignedToUserId = IsShowingMine ? AppSession.State.UserId : null,
            Keyword = SearchText?.Trim() ?? string.Empty,
            CategoryId = SelectedCategoryFilter?.Id,
            SortKey = CurrentSort?.Key,
            SortDescending = CurrentSort?.IsDescending ?? false
        };

        PagedResultSupplierList = await _supplierAppService.GetAllAsync(request);

        // With a null result the previous rows and totals stay, but the loading state is still
        // cleared below.
        if (PagedResultSupplierList != null)
        {
            _loadedSuppliers = PagedResultSupplierList.Items.ToList();
            SupplierList = new ObservableCollection<GetSupplierDto>(_loadedSuppliers);
            // Neither background fill is awaited: the page shows first and owner names and
            // pictures arrive later. Each fill catches its own per-row failures.
            LazyLoadSupplierInfos();
            LoadOwnersAsync();

            UpdatePagingTotals(PagedResultSupplierList.TotalCount, SupplierList.Count);
            // With 20 rows on this page, the text is built from 20 and TotalCount.
            TotalItems = LanguageLocalizer.Instance.ShowingResultOfResults(SupplierList.Count, TotalCount);
        }

        Loaded(isLoaded: true);
    }

    private async Task DeleteSupplier(GetSupplierDto supplier)
    {
        // The service decides whether dependencies block the delete and returns the message key to
        // show.
        var (result, errorMessage) = await _supplierAppService.CheckIfSupplierCanBeDeleted(supplier.Id);
        if (!result)
        {
            var alert = new AlertWindowViewModel(LanguageLocalizer.Instance[errorMessage]);
            // Without a desktop lifetime the method returns without an alert and without deleting.
            if (!(Avalonia.Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop))
            {
                return;
            }
            await new AlertWindow { DataContext = alert }.ShowDialog(desktop.MainWindow);
            // Thrown only after the alert is closed, so the caller's deleteTask ends in failure
            // rather than in an apparent success.
            throw new Exception("Supplier cannot be deleted due to existing dependencies.");
        }
        // The projects and cash records go first, then the supplier itself, so a step that fails
        // leaves the supplier in place; the busy flag is cleared whether or not a step fails.
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        try
        {
            await _supplierProjectAppService.RemovedSupplierProjectsBySupplierIdAsync(supplier.Id);
            await _cashierAppService.RemovedSupplierCashByClientIdAsync(supplier.Id);
            await _supplierAppService.DeleteAsync(supplier.Id);

            _userAppService.SaveAuditLogs("Delete Supplier", $"Supplier.Supplier.Service");
        }
        finally
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    private async Task LoadOwnersAsync()
    {
        // The list is captured once, so a newer page load that replaces _loadedSuppliers does not
        // change which rows this call writes to.
        var rows = _loadedSuppliers;
        if (rows is null || rows.Count == 0) return;
        try
        {
            var owners = await ApplicationServiceProvider.CreatePerCallService<IEntityAssignmentService>()
                .GetOwnersAsync("supplier", rows.Select(row => row.Id).ToList());
            // With no owners returned, every row keeps its current OwnerName.
            if (owners.Count == 0) return;
            // ToDictionary throws on a repeated UserId. That exception, like a failing service, is
            // caught below and logged as a warning, leaving the names unset.
            var people = (await CompanyPeople.ReadAsync()).ToDictionary(person => person.UserId, person => person.Name);
            // Rows with no owner get an empty string. An owner missing from the people list is
            // passed to Display as null.
            foreach (var row in rows)
                row.OwnerName = owners.TryGetValue(row.Id, out var owner)
                    ? CompanyPeople.Display(people.TryGetValue(owner, out var ownerName) ? ownerName : null)
                    : string.Empty;
        }
        catch (Exception ex)
        { AppLog.Warning("Owners unavailable for the supplier list: {Message}", ex.Message); }
    }

    private async Task LazyLoadSupplierInfos()
    {
        if (!SupplierList.Any()) return;

        // Only rows with a picture id are fetched.
        var supplierListWithProfilePic = SupplierList.Where(x => x != null && x.ProfilePictureId != null).ToList();
        // Splits the rows into at most four groups: 10 rows give a batch size of 3, so the groups
        // hold rows 0-2, 3-5, 6-8 and 9. With no rows the grouping is never evaluated, so a batch
        // size of 0 is never divided by.
        var batchSize = (int)Math.Ceiling((double)supplierListWithProfilePic.Count / 4);

        await Task.WhenAll(supplierListWithProfilePic
            .Select((client, index) => new { client, index })
            .GroupBy(x => x.index / batchSize)
            .Take(4)
            .Select(g => g.Select(x => x.client).ToList())
            .Select(batch => Task.Run(async () =>
            {
                // Every download inside a batch is started at once, so a batch groups the tasks
                // without limiting how many run together.
                await Task.WhenAll(batch.Select(supplier => Task.Run(async () =>
                {
                    if (supplier?.ProfilePictureId == null)
                    {
                        return;
                    }

                    // A failed download or decode is ignored, so that row keeps
                    // IsProfilePictureLoaded false and shows no picture.
                    try
                    {
                        // Each download gets its own per-call files service instead of the shared
                        // _filesService.
                        var file = await ApplicationServiceProvider.CreatePerCallService<IFilesService>().GetFile(supplier.ProfilePictureId.Value);
                        var bitmap = new Bitmap(StreamBytesConvert.ToStream(file.Content));
                        // The bitmap is decoded on the worker thread; only the property updates
                        // are posted to the UI thread, where bound properties are changed.
                        Dispatcher.UIThread.Post(() =>
                        {
                            supplier.ProfilePicture = bitmap;
                            supplier.IsProfilePictureLoaded = true;
                        });
                    }
                    catch (Exception)
                    {
                    }
                })));
            })));

    }

}
