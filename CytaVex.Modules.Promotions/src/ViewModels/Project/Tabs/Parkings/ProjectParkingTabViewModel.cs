/*
 * Backs a project's parking tab. It fetches the project's parkings through IParkingAppService,
 * keeps those matching the chosen status in _filtered (sorted by name), and shows one page of that
 * list at a time. LoadData must run first: it records the project id that the filter commands
 * need, and it wires a row selection to opening a detail panel, after which the list is fetched
 * and filtered again. Paging, the empty-state flag and CSV export all read the same _filtered
 * list, so an export covers every filtered parking, not only the visible page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive;
using System.Windows.Input;
using Avalonia.Platform;
using Avalonia.Svg.Skia;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;
using CytaVex.Projects;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Print.Documents;
using CytaVex.Apps.MVVM.Controls.ViewModels;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;

public class ProjectParkingTabViewModel : PagedListViewModelBase
{
    private readonly IParkingAppService _parkingAppService;

    /// <summary>
    /// Held while a parking detail panel is opening, so a second click on another row is dropped
    /// instead of raising the shared panel again.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    /// <summary>
    /// Null until LoadData runs; the filter and reset commands do nothing while it is null.
    /// </summary>
    private Guid? _projectId;

    /// <summary>Filtered parkings after applying selected filters.</summary>
    private List<GetParkingDto> _filtered = [];

    public ProjectParkingTabViewModel(IParkingAppService parkingAppService)
    {
        Columns = DeclareColumns();
        _parkingAppService = parkingAppService;
        // Each print opens a fresh per-call sheet service for the given parking.
        PrintParkingCommand = ReactiveCommand.CreateFromTask<GetParkingDto>(async x =>
        {
            await ApplicationServiceProvider.CreatePerCallService<ISheetDocumentService>().OpenParkingAsync(x);
        });
        // The picker is opened with the "unit" kind and calls back with the chosen key, which is
        // passed with the parking to a per-call letter service.
        PrintLetterCommand = ReactiveCommand.CreateFromTask<GetParkingDto>(parking =>
            CompanyDocumentPicker.OpenAsync("unit",
                key => ApplicationServiceProvider.CreatePerCallService<ICompanyLetterService>()
                    .OpenForParkingAsync(key, parking)));
        // Available is the value that ApplyStatusFilter treats as "no status filter", so the first
        // load shows every parking.
        SelectedStatus = Status.Available;
    }

    public ICommand PrintParkingCommand { get; }
    public ICommand PrintLetterCommand { get; }

    public Task LoadData(Guid projectId) =>
        WhileLoadingAsync(() => LoadDataCoreAsync(projectId));

    private async Task LoadDataCoreAsync(Guid projectId)
    {
        _projectId = projectId;

        // Picks CSV as the default export format the first time, which also loads its icon.
        if (string.IsNullOrEmpty(SelectedExportName))
            await ExportAs("CSV");

        // A row click opens that parking's detail panel.
        this.WhenAnyValue(x => x.SelectedParking)
            .WhereNotNull()
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                // A click while a panel is still opening would raise the shared panel again on
                // every callback — only the first pick in the burst opens it.
                if (!await _navigationLock.WaitAsync(0))
                    return;

                try
                {
                    // The detail view model is built with the selected parking and the project id
                    // that LoadData received.
                    var parkingDetailVm = (ParkingViewModel)ApplicationServiceProvider.CreateInstance(typeof(ParkingViewModel), SelectedParking!, projectId);
                    await SlidingContentService.Instance.OpenSlidingContentAsync<ParkingViewModel>(parkingDetailVm);
                    // Clearing the selection lets a later click on the same row register as a
                    // change again, since WhereNotNull drops the null.
                    SelectedParking = null;
                    // Refresh the list.
                    await ApplyFilters(projectId);
                }
                finally
                {
                    _navigationLock.Release();
                }
            });

        await ApplyFilters(projectId);
    }

    [Reactive] public ObservableCollection<Status> StatusFilter { get; set; }
    [Reactive] public Status? SelectedStatus { get; set; }

    [Reactive] public ObservableCollection<GetParkingDto> FilteredParkingsList { get; set; }
    /// <summary>
    /// Checks the whole filtered list, not the current page; Slice raises its change by hand
    /// because it is not a reactive property.
    /// </summary>
    public bool HasParkings => _filtered.Count > 0;

    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private void Slice()
    {
        // Falls back to page 1 when the current page starts past the end, e.g. a skip of 30 with
        // only 25 filtered parkings.
        if (CurrentPage > 1 && PageSkipCount >= _filtered.Count)
            CurrentPage = 1;

        var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        FilteredParkingsList = new ObservableCollection<GetParkingDto>(page);
        UpdatePagingTotals(_filtered.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasParkings));
    }

    [Reactive] public GetParkingDto? SelectedParking { get; set; }
    [Reactive] public bool IsCardView { get; set; }
    /// <summary>
    /// Setting SelectedParking feeds the throttled row-click pipeline set up in LoadDataCoreAsync,
    /// which opens the detail panel.
    /// </summary>
    public ReactiveCommand<GetParkingDto, Unit> OpenUnitCommand => ReactiveCommand.Create<GetParkingDto>(parking =>
    {
        SelectedParking = parking;
    });

    private List<GetParkingDto> ParkingsList { get; set; } = null!;

    /// <summary>
    /// Fetches from the service on every call, so both filter changes and the closing of a detail
    /// panel show fresh data. It then returns to page 1 before slicing.
    /// </summary>
    private async Task ApplyFilters(Guid projectId)
    {
        ParkingsList = await GetParkingsList(projectId);
        LoadFiltersSources();
        var parkingList = ApplyStatusFilter(ParkingsList, SelectedStatus);
        _filtered = parkingList
            .OrderBy(p => p.Name, NaturalOrder.Comparer)
            .ToList();
        CurrentPage = 1;

        Slice();
    }

    private async Task<List<GetParkingDto>> GetParkingsList(Guid projectId)
    {
        var parkingList = await _parkingAppService.GetParkingByProjectIdAsync(projectId);
        return ParkingsList = parkingList;
    }

    private void LoadFiltersSources()
    {
        // Built only once, so refreshes do not replace the collection the status picker is bound
        // to.
        StatusFilter ??= CreateStatusFilter();
    }

    private ObservableCollection<SelectItemDto> InsertDefaultItem(ObservableCollection<SelectItemDto> collection, string defaultItemName)
    {
        collection.Insert(0, new SelectItemDto { Id = Guid.NewGuid(), Name = defaultItemName });
        return collection;
    }

    /// <summary>
    /// Lists every Status value in declaration order, so StatusFilter[0] is the first declared
    /// value.
    /// </summary>
    private ObservableCollection<Status> CreateStatusFilter() =>
        new ObservableCollection<Status>(Enum.GetValues(typeof(Status)).Cast<Status>());

    private static List<GetParkingDto> ApplyStatusFilter(List<GetParkingDto> parkingList, Status? selectedStatus)
    {
        // Available returns the list untouched. Any other value, including null, keeps only the
        // parkings whose Status equals it.
        if (selectedStatus != Status.Available)
        {
            parkingList = [.. parkingList.Where(a => a.Status == selectedStatus)];
        }
        return parkingList;
    }

    [Reactive] public SvgImage? SelectedExportIcon { get; set; }
    [Reactive] public string? SelectedExportName { get; set; }
    [Reactive] public bool IsExportPopupToggle { get; set; }

    public ReactiveCommand<Unit, Unit> ExportCommand =>
        ReactiveCommand.CreateFromTask(Export);

    /// <summary>
    /// The file name carries today's date, and each row's five values line up with the five
    /// headers.
    /// </summary>
    private async Task Export()
    {
        await CsvExporter.ExportAsync(
            $"parkings-{DateTime.Now:yyyyMMdd}.csv",
            ["Parking", "Contact", "Statut", "Prix total", "Paiements"],
            _filtered.Select(p => (IReadOnlyList<object?>)[p.Name, p.Client?.FullName, (object)p.Status!, p.TotalPrice, p.Payments]));
    }

    public ReactiveCommand<string, Unit> ExportAsCommand =>
        ReactiveCommand.CreateFromTask<string>(ExportAs);

    private async Task ExportAs(string asType)
    {
        SelectedExportName = asType;

        // Only "CSV" and "PDF" have icons; any other name is still stored, but with no icon.
        var source = asType switch
        {
            "CSV" => SvgSource.LoadFromStream(AssetLoader.Open(new Uri("avares://CytaVex.Apps.MVVM/Assets/csv_icon.svg"))),
            "PDF" => SvgSource.LoadFromStream(AssetLoader.Open(new Uri("avares://CytaVex.Apps.MVVM/Assets/pdf_icon.svg"))),
            _ => null
        };
        SelectedExportIcon = source is null ? null : new SvgImage { Source = source };
        IsExportPopupToggle = false;
    }

    [Reactive] public int ActiveCount { get; private set; }

    public ReactiveCommand<Unit, Unit> FilterCommand =>
        ReactiveCommand.CreateFromTask(async () =>
        {
            // Counts one active filter only when a status other than Available is chosen; null
            // also counts as none.
            ActiveCount = SelectedStatus is null or Status.Available ? 0 : 1;
            if (_projectId is null) return;
            await ApplyFilters(_projectId.Value);
        });

    public ReactiveCommand<Unit, Unit> ResetFilterCommand =>
        ReactiveCommand.CreateFromTask(async () =>
        {
            ActiveCount = 0;
            if (_projectId is null) return;
            // Resets to the first declared status rather than to Available, then refetches.
            SelectedStatus = StatusFilter[0];
            await ApplyFilters(_projectId.Value);
        });

    /// <summary>
    /// All six columns are visible and essential under the "ProjectParkings" key; only Name is
    /// marked as the default.
    /// </summary>
    private static ListColumnSet DeclareColumns() =>
        new(
            "ProjectParkings",
            new ColumnOption("Name", "Name", isVisible: true, isDefault: true, isEssential: true),
            new ColumnOption("ClientName", "ClientName", isVisible: true, isDefault: false, isEssential: true),
            new ColumnOption("Status", "Status", isVisible: true, isDefault: false, isEssential: true),
            new ColumnOption("Price", "Price", isVisible: true, isDefault: false, isEssential: true),
            new ColumnOption("TotalPayment", "TotalPayment", isVisible: true, isDefault: false, isEssential: true),
            new ColumnOption("RestOfPayments", "RestOfPayments", isVisible: true, isDefault: false, isEssential: true));
}
