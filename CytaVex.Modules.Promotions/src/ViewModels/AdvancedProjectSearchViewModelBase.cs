/*
 * Provides a filterable, paged search over a project's apartments, premises and parkings, along
 * with the filter lists used to narrow it. On load it fills the filter lists from the project,
 * client, mode, facade and type services. It then keeps a selected count and an any-selected flag
 * for each list as items are ticked. A search builds one filter from every ticked item and the
 * size and price bounds, flattens the returned projects into a single result list, and shows it a
 * page at a time. Picking a result hands it to the subclass to open, then re-runs the search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.ViewModels;

/// <summary>
/// Subclasses supply how each kind of unit is opened. Paging state such as CurrentPage, PageSize
/// and PageSkipCount comes from PagedListViewModelBase.
/// </summary>
public abstract class AdvancedProjectSearchViewModelBase : PagedListViewModelBase
{
    /// <summary>
    /// Services used only while loading the filter lists and, for ProjectAppService, also when
    /// running a search.
    /// </summary>
    protected readonly IProjectAppService ProjectAppService;
    protected readonly IClientAppService ClientAppService;
    protected readonly IModeAppService ModeAppService;
    protected readonly IApartmentFacadeAppService ApartmentFacadeAppService;
    protected readonly IApartmentTypeAppService ApartmentTypeAppService;

    protected AdvancedProjectSearchViewModelBase(
        IProjectAppService projectAppService,
        IClientAppService clientAppService,
        IModeAppService modeAppService,
        IApartmentFacadeAppService apartmentFacadeAppService,
        IApartmentTypeAppService apartmentTypeAppService)
    {
        ProjectAppService = projectAppService;
        ClientAppService = clientAppService;
        ModeAppService = modeAppService;
        ApartmentFacadeAppService = apartmentFacadeAppService;
        ApartmentTypeAppService = apartmentTypeAppService;

        // Every bound collection starts empty so the view has something to bind to before loading
        // fills the lists.
        SearchResults = new ObservableCollection<SearchProjectEntityModel>();
        Blocs = new ObservableCollection<SearchNameBasedModel>();
        Floors = new ObservableCollection<SearchNameBasedModel>();
        Modes = new ObservableCollection<SearchIdBasedModel>();
        Facades = new ObservableCollection<SearchIdBasedModel>();
        Types = new ObservableCollection<SearchIdBasedModel>();
        // Distinct drops enum members that share a value, so each entity type shows once. Every
        // option starts unticked.
        ProjectEntityTypes = new ObservableCollection<SearchEntityTypeModel>(
            Enum.GetValues<ProjectEntityType>()
                .Distinct()
                .ToList()
                .Select(entity => new SearchEntityTypeModel(this, entity) { IsSelected = false }));
        // Status.None is left out of the status choices. Every other distinct value becomes an
        // unticked option.
        Statuses = new ObservableCollection<SearchStatusModel>(
            Enum.GetValues<Status>()
                .Distinct()
                .Where(s => s != Status.None)
                .ToList()
                .Select(status => new SearchStatusModel(this, status) { IsSelected = false }));
        // Sets the entity counters to their empty state, 0 and false, to match the all-unticked
        // list built above.
        EntitySelectionChanged();


        // The refresh runs only after typing pauses for 150 ms, and on the UI thread because it
        // replaces a bound collection. WhenAnyValue also emits the starting value, so one refresh
        // happens shortly after construction, when the project list may still be empty.
        this.WhenAnyValue(x => x.SearchProjectText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                // Shows a busy state for the project filter list. It is cleared in finally, so a
                // failed refresh still ends it.
                IsProjectSearching = true;
                try
                {
                    await RefreshSearchedProjects();
                }
                catch (Exception ex)
                {
                    // A failure is only logged, so the subscription stays alive for later
                    // keystrokes.
                    AppLog.Error(ex, "Advanced project search failed to refresh the projects filter list");
                }
                finally
                {
                    IsProjectSearching = false;
                }
            });

        // Works the same way as the project text filter, but for the client list.
        this.WhenAnyValue(x => x.SearchClientText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                IsClientSearching = true;
                try
                {
                    await RefreshSearchedClients();
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex, "Advanced project search failed to refresh the clients filter list");
                }
                finally
                {
                    IsClientSearching = false;
                }
            });

        // Each page change assigns a new SearchResults collection, and this clears the selection
        // whenever that happens. A stale row therefore never stays selected across pages or
        // searches.
        this.WhenAnyValue(x => x.SearchResults).Subscribe((results) =>
        {
            SelectedSearchResult = null;
        });
        // Null selections are filtered out, so clearing the selection below does not trigger
        // another navigation.
        this.WhenAnyValue(x => x.SelectedSearchResult)
            .WhereNotNull()
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async result =>
            {
                // A zero timeout makes WaitAsync return false at once if a navigation is already
                // running. A click during navigation is dropped rather than queued.
                if (!await _navigationLock.WaitAsync(0))
                {
                    return;
                }

                try
                {
                    // Entity types not listed here, if any, open nothing but still reach the
                    // deselect and re-search below.
                    switch (result.EntityType)
                    {
                        case ProjectEntityType.Apartment:
                            // The as cast yields null when the Dto is of another type, and that
                            // null is passed on to the subclass.
                            await OpenApartmentAsync(result.Dto as GetApartmentDto, result.ProjectId);
                            break;
                        case ProjectEntityType.Local:
                            await OpenLocalAsync(result.Dto as GetPremiseDto, result.ProjectId);
                            break;
                        case ProjectEntityType.Parking:
                            await OpenParkingAsync(result.Dto as GetParkingDto, result.ProjectId);
                            break;
                    }
                    // Deselect so the row can be re-opened on next click.
                    SelectedSearchResult = null;
                    // Re-run the search so restored rows reflect their latest status.
                    await _search();
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex, "Advanced project search failed to open the selected {EntityType}", result.EntityType);
                }
                finally
                {
                    // Released in finally so a failed navigation cannot block every later click.
                    _navigationLock.Release();
                }
            });
        // Called last so the collections and subscriptions set up above already exist when loading
        // begins.
        BeginLoading();
    }

    /// <summary>
    /// Fills every filter list in a fixed order. Projects are loaded first and then clients, and
    /// each text filter is refreshed once its backing list exists. Each model is given the recount
    /// method of its own group.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        var projects = await ProjectAppService.GetAllProjectsDto();

        // _projects holds the full project list. SearchedProjects is only the part that matches
        // SearchProjectText.
        _projects = new List<SearchIdBasedModel>(projects.Select(project => new SearchIdBasedModel(
                project.Name,
                project.Id,
                ProjectSelectionChanged)
            { IsSelected = false }));
        // Re-applies any text typed before loading finished, so the visible list matches the
        // current filter.
        await RefreshSearchedProjects();

        var blocNames = await ProjectAppService.GetAllBlocsDistinctByName();
        _allBlocs = blocNames.Select(b => new SearchNameBasedModel(b, BlocSelectionChanged) { IsSelected = false }).ToList();
        // Blocs, floors, modes, facades and types have no text filter, so the visible collection
        // holds the whole list.
        Blocs = new ObservableCollection<SearchNameBasedModel>(_allBlocs);

        var floorNames = await ProjectAppService.GetAllFloorsDistinctByName();
        _allFloors = floorNames.Select(f => new SearchNameBasedModel(f, FloorSelectionChanged) { IsSelected = false }).ToList();
        Floors = new ObservableCollection<SearchNameBasedModel>(_allFloors);

        var clientsDto = await ClientAppService.GetClientsAsync();
        _clients = new List<SearchIdBasedModel>(clientsDto.Select(client => new SearchIdBasedModel(
                client.FullName,
                client.Id,
                ClientSelectionChanged)
            { IsSelected = false }));

        var modes = await ModeAppService.GetAllModesFromDB();
        _allModes = modes
            .Select(m => new SearchIdBasedModel(m.Name, m.Id, ModeSelectionChanged) { IsSelected = false })
            .ToList();
        Modes = new ObservableCollection<SearchIdBasedModel>(_allModes);

        var facades = await ApartmentFacadeAppService.GetAllFacadesFromDB();
        _allFacades = facades
            .Select(f => new SearchIdBasedModel(f.Name, f.Id, FacadeSelectionChanged) { IsSelected = false })
            .ToList();
        Facades = new ObservableCollection<SearchIdBasedModel>(_allFacades);

        var types = await ApartmentTypeAppService.GetAllTypesFromDB();
        _allTypes = types
            .Select(t => new SearchIdBasedModel(t.Name, t.Id, TypeSelectionChanged) { IsSelected = false })
            .ToList();
        Types = new ObservableCollection<SearchIdBasedModel>(_allTypes);

        // Runs after _clients is filled so the client list shows right away, even if no text has
        // been typed.
        await RefreshSearchedClients();
    }

    #region Project Entity
    /// <summary>
    /// The _all lists keep every loaded item. The public collections are what the view binds to.
    /// </summary>
    private List<SearchIdBasedModel> _projects = [];
    private List<SearchNameBasedModel> _allBlocs = new();
    private List<SearchNameBasedModel> _allFloors = new();
    private List<SearchIdBasedModel> _clients = [];
    private List<SearchIdBasedModel> _allModes = new();
    private List<SearchIdBasedModel> _allFacades = new();
    private List<SearchIdBasedModel> _allTypes = new();

    [Reactive] public ObservableCollection<SearchEntityTypeModel> ProjectEntityTypes { get; set; }
    [Reactive] public bool IsThereAnyEntitySelected { get; set; }
    [Reactive] public int SelectedEntitiesCount { get; set; }
    /// <summary>
    /// Recounts the ticked entity types. The result drives both the count and the any-selected
    /// flag, so 2 ticked gives 2 and true.
    /// </summary>
    public void EntitySelectionChanged()
    {
        var selectedItems = ProjectEntityTypes
            .Where(x => x.IsSelected)
            .ToList();

        SelectedEntitiesCount = selectedItems.Count;
        IsThereAnyEntitySelected = SelectedEntitiesCount > 0;
    }


    #region Projects

    [Reactive] public string SearchProjectText { get; set; }
    [Reactive] public bool IsProjectSearching { get; set; }
    [Reactive] public ObservableCollection<SearchIdBasedModel> SearchedProjects { get; set; }
    [Reactive] public bool IsThereAnyProjectSelected { get; set; }
    [Reactive] public int SelectedProjectsCount { get; set; }
    /// <summary>
    /// Counts over _projects, not SearchedProjects, so projects hidden by the text filter still
    /// count when ticked.
    /// </summary>
    public void ProjectSelectionChanged()
    {
        var selectedItems = _projects
            .Where(x => x.IsSelected)
            .ToList();

        SelectedProjectsCount = selectedItems.Count;
        IsThereAnyProjectSelected = SelectedProjectsCount > 0;
    }
    /// <summary>
    /// Matches by case-insensitive substring. Typing "bl" keeps a project named "Blue Tower". Empty
    /// or null text shows every project.
    /// </summary>
    private Task RefreshSearchedProjects()
    {
        if (string.IsNullOrEmpty(SearchProjectText))
        {
            SearchedProjects = new ObservableCollection<SearchIdBasedModel>(_projects);
        }
        else
        {
            var searchedProjects = _projects.Where(p => p.Name.Contains(SearchProjectText, StringComparison.OrdinalIgnoreCase));
            SearchedProjects = new ObservableCollection<SearchIdBasedModel>(searchedProjects);
        }
        // Runs synchronously. It returns a Task only so callers can await it the same way as other
        // loaders.
        return Task.CompletedTask;
    }

    #endregion

    #region Blocs

    [Reactive] public ObservableCollection<SearchNameBasedModel> Blocs { get; set; }
    [Reactive] public bool IsThereAnyBlocSelected { get; set; }
    [Reactive] public int SelectedBlocsCount { get; set; }
    public void BlocSelectionChanged()
    {
        // Counts over the bound Blocs collection, which holds the whole bloc list because blocs
        // are not filtered by text.
        var selectedItems = Blocs
            .Where(x => x.IsSelected)
            .ToList();

        SelectedBlocsCount = selectedItems.Count;
        IsThereAnyBlocSelected = SelectedBlocsCount > 0;
    }

    #endregion Blocs

    #region Floors

    [Reactive] public ObservableCollection<SearchNameBasedModel> Floors { get; set; }
    [Reactive] public bool IsThereAnyFloorSelected { get; set; }
    [Reactive] public int SelectedFloorsCount { get; set; }
    public void FloorSelectionChanged()
    {
        var selectedItems = Floors
            .Where(x => x.IsSelected)
            .ToList();

        SelectedFloorsCount = selectedItems.Count;
        IsThereAnyFloorSelected = SelectedFloorsCount > 0;
    }

    #endregion Floors

    #region Clients

    [Reactive] public string SearchClientText { get; set; }
    [Reactive] public bool IsClientSearching { get; set; }
    [Reactive] public ObservableCollection<SearchIdBasedModel> SearchedClients { get; set; }
    [Reactive] public bool IsThereAnyClientSelected { get; set; }
    [Reactive] public int SelectedClientsCount { get; set; }
    /// <summary>
    /// Like ProjectSelectionChanged, this counts over the full client list, so ticked clients
    /// hidden by the search text are still counted.
    /// </summary>
    public void ClientSelectionChanged()
    {
        var selectedItems = _clients
            .Where(x => x.IsSelected)
            .ToList();

        SelectedClientsCount = selectedItems.Count;
        IsThereAnyClientSelected = SelectedClientsCount > 0;
    }
    /// <summary>
    /// Uses the same rules as RefreshSearchedProjects, applied to client full names.
    /// </summary>
    private Task RefreshSearchedClients()
    {
        if (string.IsNullOrEmpty(SearchClientText))
        {
            SearchedClients = new ObservableCollection<SearchIdBasedModel>(_clients);
        }
        else
        {
            var searchedClients = _clients.Where(p => p.Name.Contains(SearchClientText, StringComparison.OrdinalIgnoreCase));
            SearchedClients = new ObservableCollection<SearchIdBasedModel>(searchedClients);
        }
        return Task.CompletedTask;
    }


    #endregion Clients

    #region Status

    [Reactive] public ObservableCollection<SearchStatusModel> Statuses { get; set; }
    [Reactive] public bool IsThereAnyStatusSelected { get; set; }
    [Reactive] public int SelectedStatusCount { get; set; }
    public void StatusSelectionChanged()
    {
        var selectedItems = Statuses
            .Where(x => x.IsSelected)
            .ToList();

        SelectedStatusCount = selectedItems.Count;
        IsThereAnyStatusSelected = SelectedStatusCount > 0;
    }

    #endregion Status

    #region Price and Size

    /// <summary>
    /// Zero is the reset value set by ClearCommand. How the service reads a zero bound is up to the
    /// service.
    /// </summary>
    [Reactive] public double MinSize { get; set; }
    [Reactive] public double MaxSize { get; set; }
    [Reactive] public double MinPrice { get; set; }
    [Reactive] public double MaxPrice { get; set; }

    #endregion Price and Size

    #region Mode

    [Reactive] public ObservableCollection<SearchIdBasedModel> Modes { get; set; }
    [Reactive] public bool IsThereAnyModeSelected { get; set; }
    [Reactive] public int SelectedModesCount { get; set; }
    public void ModeSelectionChanged()
    {
        var selectedItems = Modes
            .Where(x => x.IsSelected)
            .ToList();

        SelectedModesCount = selectedItems.Count;
        IsThereAnyModeSelected = SelectedModesCount > 0;
    }

    #endregion Mode

    #region Facade

    [Reactive] public ObservableCollection<SearchIdBasedModel> Facades { get; set; }
    [Reactive] public bool IsThereAnyFacadeSelected { get; set; }
    [Reactive] public int SelectedFacadesCount { get; set; }
    public void FacadeSelectionChanged()
    {
        var selectedItems = Facades
            .Where(x => x.IsSelected)
            .ToList();

        SelectedFacadesCount = selectedItems.Count;
        IsThereAnyFacadeSelected = SelectedFacadesCount > 0;
    }

    #endregion Facade

    #region Type

    [Reactive] public ObservableCollection<SearchIdBasedModel> Types { get; set; }
    [Reactive] public bool IsThereAnyTypeSelected { get; set; }
    [Reactive] public int SelectedTypesCount { get; set; }
    public void TypeSelectionChanged()
    {
        var selectedItems = Types
            .Where(x => x.IsSelected)
            .ToList();

        SelectedTypesCount = selectedItems.Count;
        IsThereAnyTypeSelected = SelectedTypesCount > 0;
    }

    #endregion Type

    #region Search Results

    /// <summary>The single, unsliced result set.</summary>
    private List<SearchProjectEntityModel> _all = new();
    /// <summary>
    /// Allows at most one navigation at a time. The count starts at 1 and cannot rise above 1.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    [Reactive] public ObservableCollection<SearchProjectEntityModel> SearchResults { get; set; }
    [Reactive] public SearchProjectEntityModel? SelectedSearchResult { get; set; }
    [Reactive] public int SearchResultsCount { get; set; }

    /// <summary>
    /// Paging needs no fetch because the full result set is already in _all. Only the visible slice
    /// is rebuilt.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private void Slice()
    {
        // Falls back to page 1 when the current page starts past the end of the results. With a
        // skip count of 60 and only 45 results left, the view returns to the first page instead of
        // showing an empty one.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
        {
            CurrentPage = 1;
        }

        // An empty result set gives an empty page and a total of 0.
        var page = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        SearchResults = new ObservableCollection<SearchProjectEntityModel>(page);
        SearchResultsCount = _all.Count;

        UpdatePagingTotals(_all.Count, page.Count);
    }

    [Reactive] public bool IsSearching { get; set; }

    public ReactiveCommand<Unit, Unit> SearchCommand
    {
        get
        {
            // Each read of this property builds a new command around _search.
            return ReactiveCommand.CreateFromTask(_search);
        }
    }

    /// <summary>
    /// Asks the service for projects that match the filter, then flattens them into one list.
    /// Apartments come first, then premises, then parkings, and the view opens on the first page.
    /// </summary>
    private async Task _search()
    {
        // IsSearching is reset at the end of the method, after the new page has been sliced.
        IsSearching = true;

        var filter = SetupTheFilterModel();
        // A null reply is treated as no projects, which leaves an empty result list.
        var projects = (await ProjectAppService.GetAllProjectsWithFilters(filter)) ?? new List<GetProjectDto>();
        // Unit kinds left out of the filter come back without their list.

        // Apartments together with the name and id of the project each one belongs to.
        var apartments = projects.SelectMany(p => (p.Blocs ?? []).SelectMany(b => b.Floors.SelectMany(f => f.Apartments.Select(
                a => (Apartment: a, ProjectName: p.Name, ProjectId: p.Id))))).ToList();

        // Premises together with the name and id of the project each one belongs to.
        var locals = projects.SelectMany(p => (p.Premises ?? []).Select(l => (Local: l, ProjectName: p.Name, ProjectId: p.Id))).ToList();

        // Parkings together with the name and id of the project each one belongs to.
        var parkings = projects.SelectMany(p => (p.Parkings ?? []).Select(pk => (Parking: pk, ProjectName: p.Name, ProjectId: p.Id))).ToList();

        // Each row keeps its DTO and project id so the selection handler can open it. Missing
        // payment and price amounts show as 0.
        _all = new List<SearchProjectEntityModel>(
            apartments.Select(a => new SearchProjectEntityModel
            {
                ProjectName = a.ProjectName,
                Status = a.Apartment.Status,
                EntityType = ProjectEntityType.Apartment,
                EntityName = a.Apartment.Name,
                TotalPayment = a.Apartment.TotalPaymentAmount ?? 0,
                RestOfPayments = a.Apartment.RestOfPayments ?? 0,
                TotalPrice = a.Apartment.TotalPrice ?? 0,
                Dto = a.Apartment,
                ProjectId = a.ProjectId
            })
            .Concat(locals.Select(l => new SearchProjectEntityModel
            {
                ProjectName = l.ProjectName,
                Status = l.Local.Status,
                EntityType = ProjectEntityType.Local,
                EntityName = l.Local.Name,
                TotalPayment = l.Local.TotalPaymentAmount ?? 0,
                RestOfPayments = l.Local.RestOfPayment ?? 0,
                TotalPrice = l.Local.TotalPrice ?? 0,
                Dto = l.Local,
                ProjectId = l.ProjectId
            }))
            .Concat(parkings.Select(p => new SearchProjectEntityModel
            {
                ProjectName = p.ProjectName,
                Status = p.Parking.Status,
                EntityType = ProjectEntityType.Parking,
                EntityName = p.Parking.Name,
                TotalPayment = p.Parking.TotalPaymentAmount ?? 0,
                RestOfPayments = p.Parking.RestOfPayment ?? 0,
                TotalPrice = p.Parking.TotalPrice ?? 0,
                Dto = p.Parking,
                ProjectId = p.ProjectId
            }))
        );

        // A new search always starts at the first page, whatever page was shown before.
        CurrentPage = 1;
        Slice();
        IsSearching = false;
    }


    /// <summary>
    /// Gathers every ticked item into one filter. Project and client ids come from the full lists,
    /// so ticked items hidden by a text filter are still sent. An empty list means nothing was
    /// ticked in that group.
    /// </summary>
    private AdvancedProjectSearchFilter SetupTheFilterModel()
    {
        var selectedEntityTypes = ProjectEntityTypes
            .Where(x => x.IsSelected)
            .Select(x => x.EntityType)
            .ToList();

        var selectedProjectIds = _projects
            .Where(x => x.IsSelected)
            .Select(x => x.Id)
            .ToList();

        var selectedBlocNames = Blocs
            .Where(x => x.IsSelected)
            .Select(x => x.Name)
            .ToList();

        var selectedFloorNames = Floors
            .Where(x => x.IsSelected)
            .Select(x => x.Name)
            .ToList();

        var selectedClientIds = _clients
            .Where(x => x.IsSelected)
            .Select(x => x.Id)
            .ToList();

        var selectedStatuses = Statuses
            .Where(x => x.IsSelected)
            .Select(x => x.Status)
            .ToList();

        var selectedModeIds = Modes
            .Where(x => x.IsSelected)
            .Select(x => x.Id)
            .ToList();

        var selectedFacadeIds = Facades
            .Where(x => x.IsSelected)
            .Select(x => x.Id)
            .ToList();

        var selectedTypeIds = Types
            .Where(x => x.IsSelected)
            .Select(x => x.Id)
            .ToList();

        // The double bounds are converted to decimal for the filter. A value outside decimal's
        // range, or NaN, makes the cast throw.
        var filterModel = new AdvancedProjectSearchFilter
        {
            EntityTypes = selectedEntityTypes,
            ProjectIds = selectedProjectIds,
            BlocNames = selectedBlocNames,
            FloorNames = selectedFloorNames,
            ClientIds = selectedClientIds,
            StatusTypes = selectedStatuses,
            MinSize = MinSize,
            MaxSize = MaxSize,
            MinPrice = (decimal)MinPrice,
            MaxPrice = (decimal)MaxPrice,
            ApartmentModeIds = selectedModeIds,
            ApartmentFacadeIds = selectedFacadeIds,
            ApartmentTypeIds = selectedTypeIds,
        };

        return filterModel;
    }

    /// <summary>Opens the view of the selected apartment.</summary>
    /// <param name="projectId">The id of the project the apartment belongs to.</param>
    protected abstract Task OpenApartmentAsync(GetApartmentDto dto, Guid projectId);

    /// <summary>Opens the view of the selected local.</summary>
    /// <param name="projectId">The id of the project the local belongs to.</param>
    protected abstract Task OpenLocalAsync(GetPremiseDto dto, Guid projectId);

    /// <summary>Opens the view of the selected parking.</summary>
    /// <param name="projectId">The id of the project the parking belongs to.</param>
    protected abstract Task OpenParkingAsync(GetParkingDto dto, Guid projectId);

    /// <summary>
    /// Like SearchCommand, each read of this property builds a new command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ClearCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask(_clear);
        }
    }

    /// <summary>
    /// Resets the bounds, unticks every filter item and recounts each group, then clears both text
    /// filters. It does not re-run the search, so the shown results stay until the next search.
    /// </summary>
    private async Task _clear()
    {
        MinPrice = 0;
        MaxPrice = 0;
        MinSize = 0;
        MaxSize = 0;
        foreach (var entityType in ProjectEntityTypes)
        {
            entityType.IsSelected = false;
        }
        EntitySelectionChanged();
        // Unticks the full project list, including any projects hidden by the current text filter.
        foreach (var project in _projects)
        {
            project.IsSelected = false;
        }
        ProjectSelectionChanged();
        foreach (var bloc in Blocs)
        {
            bloc.IsSelected = false;
        }
        BlocSelectionChanged();
        foreach (var floor in Floors)
        {
            floor.IsSelected = false;
        }
        FloorSelectionChanged();
        foreach (var client in _clients)
        {
            client.IsSelected = false;
        }
        ClientSelectionChanged();
        foreach (var status in Statuses)
        {
            status.IsSelected = false;
        }
        StatusSelectionChanged();
        foreach (var mode in Modes)
        {
            mode.IsSelected = false;
        }
        ModeSelectionChanged();
        foreach (var facade in Facades)
        {
            facade.IsSelected = false;
        }
        FacadeSelectionChanged();
        foreach (var type in Types)
        {
            type.IsSelected = false;
        }
        TypeSelectionChanged();
        // The text is cleared before the refresh runs, so both lists show every item at once. The
        // throttled text subscription will also refresh them shortly afterwards.
        SearchProjectText = "";
        await RefreshSearchedProjects();
        SearchClientText = "";
        await RefreshSearchedClients();
    }
    #endregion Search Results

    #endregion Project Entity
}
