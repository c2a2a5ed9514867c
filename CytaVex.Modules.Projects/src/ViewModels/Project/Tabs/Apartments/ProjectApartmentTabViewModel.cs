/*
 * Shows a project's apartments as a filtered list for an Avalonia view, with print and export
 * options. LoadData fetches the project's apartments through ApplicationServiceProvider and hooks
 * up reactive subscriptions, so any change to the bloc, type, floor or status selection refetches
 * the list and reruns ApplyFilters. The filter dropdown sources are built only once, from the
 * first fetched list. Picking an apartment opens its detail view in a sliding panel and reloads
 * the list once that call returns. A tab change raised by OverviewTabViewModel sets the status
 * selection, which starts the same filtering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows.Input;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.Services.Printing;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Configuration.Dto;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Overview;
using cytaVex.Print;
using cytaVex.Projects;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Projects.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Svg;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
public class ProjectApartmentTabViewModel : ViewModelBase
{
    /// <summary>
    /// Injected through the constructor and used only by PrintAppartmentCommand.
    /// </summary>
    private readonly IPrintService _printService;
    /// <summary>
    /// True while the apartment detail panel opened by the SelectedApartment subscription is
    /// awaited.
    /// </summary>
    private bool _isGoingToApartmentDetailView;

    public ICommand PrintAppartmentCommand { get; }
    
    public ProjectApartmentTabViewModel(IPrintService printService)
    {
        // Unvalidated works as the "all statuses" value in ApplyStatusFilter, so the list starts
        // with no status filter.
        SelectedStatus = Status.Unvalidated;
        _printService = printService;
        
        // A static event, so it holds a reference to this instance for as long as the handler
        // stays attached.
        OverviewTabViewModel.ApartmentTabChanged += OnApartmentTabChanged;

        // Loads the company settings before every print, so each print uses the current settings.
        PrintAppartmentCommand = ReactiveCommand.CreateFromTask<GetApartmentDto>(async x => {
           CompanySettingDto setting = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
           await _printService.Print(PrintTemplateType.DossierRennovo, ModuleType.Apartment, x, setting);
        });
    }

    /// <summary>
    /// Must be called after construction for filtering and selection to work. Each call adds
    /// another pair of subscriptions and a new PrintApartmentCommand.
    /// </summary>
    public async Task LoadData(Guid projectId)
    {
        PrintApartmentCommand = ReactiveCommand.CreateFromTask<GetApartmentDto>(async apartmentDetail =>
        {
            await PrintApartment(apartmentDetail);
        });

        // WhenAnyValue emits the current values as soon as it is subscribed, so the first fetch
        // and filter run right away. After that, a change to any of the four properties refetches
        // from the service.
        this.WhenAnyValue(x => x.SelectedFloor,
                x => x.SelectedStatus,
                x => x.SelectedType,
                x => x.SelectedBloc)
            .WhereNotNull()
            .Subscribe(async _ => await ApplyFilters(projectId));

        this.WhenAnyValue(x => x.SelectedApartment)
            .WhereNotNull()
            .Subscribe(async _ =>
            {
                // Clearing SelectedApartment after the panel returns lets the same apartment be
                // picked again, and WhereNotNull stops that null from opening another panel.
                _isGoingToApartmentDetailView = true;
                ApartmentViewModel hello = new ApartmentViewModel(SelectedApartment!, projectId);
                await
                    SlidingContentService.Instance.OpenSlidingContentAsync<ApartmentViewModel>(hello);
                SelectedApartment = null;
                _isGoingToApartmentDetailView = false;
                await ApplyFilters(projectId);
            });
    }

    [Reactive] public ObservableCollection<Status> StatusFilter { get; set; }
    [Reactive] public ObservableCollection<SelectItemDto> TypeDD { get; set; }
    [Reactive] public ObservableCollection<SelectItemDto> FloorsFilter { get; set; }
    [Reactive] public ObservableCollection<SelectItemDto> BlocsFilter { get; set; }

    /// <summary>
    /// Replaced with a fresh fetch on every ApplyFilters run. It is the unfiltered source for both
    /// filtering and the first build of the dropdowns.
    /// </summary>
    private IEnumerable<GetApartmentDto> ApartmentsList { get; set; }

    [Reactive] public ObservableCollection<GetApartmentDto> FilteredApartmentsList { get; set; }
    [Reactive] public GetApartmentDto SelectedApartment { get; set; }
    [Reactive] public SelectItemDto SelectedBloc { get; set; }
    [Reactive] public SelectItemDto SelectedType { get; set; }
    [Reactive] public SelectItemDto SelectedFloor { get; set; }
    [Reactive] public Status? SelectedStatus { get; set; }

    public ReactiveCommand<GetApartmentDto, Unit> PrintApartmentCommand { get; set; }

    private async Task PrintApartment(GetApartmentDto apartment)
    {
    }


    private async Task OpenClient()
    {
    }

    private async Task<IEnumerable<GetApartmentDto>> GetApartmentsList(Guid projectId)
    {
        return await ApplicationServiceProvider.ApartmentAppService.GetClientApartmentsByProjectIdAsync(projectId);
    }


    /// <summary>
    /// Each source is built only while it is still null, so later fetches do not change the
    /// dropdown entries.
    /// </summary>
    private void LoadFiltersSources()
    {
        if (BlocsFilter is null)
        {
            BlocsFilter = CreateSelectItemDtos(ApartmentsList, s => s.Floor.Bloc.Name);
        }

        if (FloorsFilter is null)
        {
            FloorsFilter = CreateSelectItemDtos(ApartmentsList, s => s.Floor.Name);
        }

        if (StatusFilter is null)
        {
            StatusFilter = CreateStatusFilter();
        }

        if (TypeDD is null)
        {
            TypeDD = CreateSelectItemDtos(ApartmentsList, s => s.Name);
        }
    }

    /// <summary>
    /// DistinctBy keeps the first apartment for each name, so that apartment's Id becomes the item
    /// Id. For example, A1 and A2 in bloc "B" and A3 in bloc "C" give "", then "B" with A1's Id,
    /// then "C" with A3's Id.
    /// </summary>
    private ObservableCollection<SelectItemDto> CreateSelectItemDtos(
        IEnumerable<GetApartmentDto> source,
        Func<GetApartmentDto, string> selector,
        string defaultItemName = "")
    {
        var selectItems = source
            .Select(s => new SelectItemDto { Id = s.Id, Name = selector(s) })
            .DistinctBy(s => s.Name);

        return InsertDefaultItem(new ObservableCollection<SelectItemDto>(selectItems), defaultItemName);
    }

    private ObservableCollection<SelectItemDto> InsertDefaultItem(ObservableCollection<SelectItemDto> collection,
        string defaultItemName)
    {
        // The default item gets a fresh Guid and goes at index 0. Its name is empty by default,
        // and ApplyFilter treats an empty name as "no filter".
        collection.Insert(0, new SelectItemDto { Id = Guid.NewGuid(), Name = defaultItemName });
        return collection;
    }

    private ObservableCollection<Status> CreateStatusFilter()
    {
        return new ObservableCollection<Status>(Enum.GetValues(typeof(Status)).Cast<Status>());
    }

    private async Task ApplyFilters(Guid projectId)
    {
        // If no export type has been chosen yet, CSV is selected along with its icon.
        if (string.IsNullOrEmpty(SelectedExportName))
        {
            await ExportAs("CSV");
        }
        
        ApartmentsList = await GetApartmentsList(projectId);
        LoadFiltersSources();

        // The Where calls below are deferred. Their lambdas read the Selected properties when the
        // ObservableCollection on the last line enumerates them.
        IEnumerable<GetApartmentDto> filteredApartments = ApartmentsList;

        filteredApartments = ApplyFilter(filteredApartments, SelectedBloc, a => a.Floor.Bloc.Name == SelectedBloc?.Name,
            "");
        filteredApartments = ApplyFilter(filteredApartments, SelectedType, a => a.Name == SelectedType?.Name,
            "");
        filteredApartments = ApplyFilter(filteredApartments, SelectedFloor, a => a.Floor.Name == SelectedFloor?.Name,
            "");
        filteredApartments = ApplyStatusFilter(filteredApartments, SelectedStatus, "");

        FilteredApartmentsList = new ObservableCollection<GetApartmentDto>(filteredApartments);
    }

    private IEnumerable<GetApartmentDto> ApplyFilter(
        IEnumerable<GetApartmentDto> apartments, 
        SelectItemDto selectedFilter, 
        Func<GetApartmentDto, bool> filterCondition, 
        string defaultSelection)
    {
        // A null selection, an empty name, or a name equal to defaultSelection leaves the sequence
        // unchanged. All three calls pass "", so the empty default item clears the filter.
        if (!string.IsNullOrEmpty(selectedFilter?.Name) && selectedFilter.Name != defaultSelection)
        {
            apartments = apartments.Where(filterCondition);
        }

        return apartments;
    }
    
    private static IEnumerable<GetApartmentDto> ApplyStatusFilter(
        IEnumerable<GetApartmentDto> apartments, 
        Status? selectedStatus, 
        string defaultSelection)
    {
        // Unvalidated means no status filter. Any other value keeps only apartments with exactly
        // that status.
        if (selectedStatus != Status.Unvalidated)
        {
            apartments = apartments.Where(a => a.Status == selectedStatus);
        }

        return apartments;
    }

    private Window? FindParentWindow()
    {
        // Returns null when the app does not run with a classic desktop lifetime or has no main
        // window.
        return (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
    }
    
    #region EXPORT

    [Reactive] public SvgImage SelectedExportIcon { get; set; }
    [Reactive] public string SelectedExportName { get; set; }
    [Reactive] public bool IsExportPopupToggle { get; set; }

    /// <summary>
    /// Expression-bodied, so each read of the property creates a new command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportCommand => ReactiveCommand.CreateFromTask(Export);
    
    private async Task Export()
    {
    }
    
    public ReactiveCommand<string, Unit> ExportAsCommand => ReactiveCommand.CreateFromTask<string>(ExportAs);

    
    private async Task ExportAs(string asType)
    {
        SelectedExportName = asType;
        // Any type other than "CSV" or "PDF" gives a null source and so no icon. The name is still
        // stored.
        var svgSource = asType switch
        {
            "CSV" => SvgSource.Load(AssetLoader.Open(new Uri("avares://cytaVex.apps.MVVM/Assets/csv_icon.svg"))),
            "PDF" => SvgSource.Load(AssetLoader.Open(new Uri("avares://cytaVex.apps.MVVM/Assets/pdf_icon.svg"))),
            _ => null
        };
        
        SelectedExportIcon = svgSource != null ? new SvgImage { Source = svgSource } : null;
        
        // Closes the export popup once the choice is recorded.
        IsExportPopupToggle = false;
    }
    #endregion

    private async void OnApartmentTabChanged(object? sender, Status status)
    {
        // If LoadData has subscribed, this starts a refetch and refilter through the WhenAnyValue
        // pipeline.
        SelectedStatus = status;
    }
}
