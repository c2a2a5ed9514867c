/*
 * Drives the paged projects list screen: it requests one page at a time from the project service,
 * exposes it with pagination text and navigation flags, and opens the add, edit, delete, print and
 * overview flows for a row. The constructor builds the dialog interactions and commands, sets
 * CurrentPage to 1, then runs InitializeAsync, whose WhenAnyValue subscriptions do the rest. A
 * CurrentPage change reloads the page, CurrentPage or TotalPages changes refresh the text and the
 * next and previous flags, and a non-null SelectedProject navigates to the project overview.
 * LoadData, SortProjects and InitializeAsync bracket their work with Loaded(false) and
 * Loaded(true).
 */
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using DynamicData;
using cytaVex.Application.Authorization;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Helpers;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.Clients;
using cytaVex.Clients.Dtos;
using cytaVex.Modules.Projects.Models;
using cytaVex.Modules.Projects.ViewModels.Project;
using cytaVex.Projects;
using cytaVex.Projects.Dtos;
using cytaVex.Repositories.Projects.Dto;
using cytaVex.Suppliers;
using cytaVex.Print;
using cytaVex.apps.MVVM.Services.Printing;

namespace cytaVex.Modules.Projects.ViewModels.ProjectsList;

public class ProjectListViewModel : ViewModelBase, IRoutableViewModel, ILazyLoaderViewModel
{
    #region Constructors and private Fields

    private readonly IProjectAppService _projectAppService;
    private readonly IClientAppService _clientAppService;
    /// <summary>
    /// Total project count across all pages, as reported by the last non-null LoadData result; it
    /// feeds TotalPages and the TotalItems text.
    /// </summary>
    private int OverAllCount;

    public ProjectListViewModel(IProjectAppService projectAppService,
        IClientAppService clientAppService,
        ISupplierAppService supplierAppService,
        IPrintService printService,
        IScreen? screen = null,
        int? selectedTabItemIndex = null
    )
    {
        _projectAppService = projectAppService;
        _clientAppService = clientAppService;
        _supplierAppService = supplierAppService;
        _printService = printService;
        // Falls back to the IScreen registered in the Splat locator when no screen is passed in.
        HostScreen = screen ?? Locator.Current.GetService<IScreen>()!;

        ShowDialog = new Interaction<AddProjectViewModel, AddProjectViewModel?>();
        ShowDialogEdit = new Interaction<EditProjectViewModel, EditProjectViewModel?>();
        ShowDialogDelete = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel?>();

        AddProjectCommand = ReactiveCommand.CreateFromTask<object>(async obj =>
        {
            var addProjectViewModel = new AddProjectViewModel(null);
            await ShowDialog.Handle(addProjectViewModel);
        });

        // Loads the full project by id, maps it to ProjectLocal and shows it in the add dialog;
        // the list is reloaded once the dialog interaction completes, whatever it returns.
        EditProjectCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(async x =>
        {
            var project = await GetProjectFromDb(x.Id);
            var editProjectViewModel = new AddProjectViewModel(project);
            await ShowDialog.Handle(editProjectViewModel);
            LoadData();
        });

        // The full project is fetched first because DeleteProject takes a GetProjectDto; the
        // deletion itself runs only if the delete dialog invokes the callback it receives. The
        // list is reloaded after the dialog closes and the busy flag is then cleared.
        DeleteProjectCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(async x =>
        {
            var getProjectDto = await ApplicationServiceProvider.ProjectAppService.GetAsync(new EntityDto<Guid>(x.Id));

            var deleteWindow = new DeleteWindowViewModel(() => DeleteProject(getProjectDto));
            await ShowDialogDelete.Handle(deleteWindow);

            LoadData();

            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        });

        // Reads the company settings first so the printed project details can include them.
        PrintProjectCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(async x =>
        {
            var companyInformation = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();

            await _printService.Print(PrintTemplateType.Details, ModuleType.Project, x, companyInformation);
        });

        // Reloads the list whenever another screen navigates back with the target name
        // ProjectsList.
        NavigationEventService.OnNavigateBack += HandleNavigateBack;

        SortProjectVm = new SortProjectPopupViewModel(this);

        // Page number Piagination initial value
        CurrentPage = 1;

        SelectedTabIndex = selectedTabItemIndex ?? 0;

        NextPageCommand = ReactiveCommand.Create(NextPage);

        PreviousPageCommand = ReactiveCommand.Create(PreviousPage);

        IsDraftList = false;

        // InitializeAsync contains no await, so it runs synchronously before the constructor
        // returns; the continuation only forwards a flattened exception to ReactiveUI's default
        // handler.
        InitializeAsync()
            .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
                    }
                },
                TaskScheduler.Default);
    }

    #endregion Constructors and private Fields

    #region Implemented Properties From ILazyLoaderViewModel

    public async Task InitializeAsync()
    {
        Loaded(false);

        // Example: CurrentPage 2 and TotalPages 5 give "2 of 5"; before any data arrives
        // TotalPages is 0, giving "1 of 0".
        this.WhenAnyValue(x => x.CurrentPage, x => x.TotalPages)
            .Subscribe(
                _ => { PaginationText = $"{CurrentPage} of {TotalPages}"; });

        // WhenAnyValue emits the current value on subscription, so with CurrentPage already 1 this
        // loads the first page at once, then reloads on every later page change.
        this.WhenAnyValue(x => x.CurrentPage)
            .Subscribe(
                _ => { LoadData(); });

        this.WhenAnyValue(x => x.TotalPages, x => x.CurrentPage)
            .Subscribe(
                _ => { UpdatePageNavigationStatus(); });

        // WhereNotNull keeps the reset of SelectedProject to null after navigation from starting
        // another navigation.
        this.WhenAnyValue(x => x.SelectedProject)
            .WhereNotNull()
            .Subscribe(async _ => { await NavigateToProjectOverviewPage(); });

        Loaded(true);
    }

    [Reactive] public bool IsLoaded { get; set; } = false;
    public event EventHandler<bool>? LoadedEvent;

    /// <summary>
    /// Keeps IsLoaded and LoadedEvent in step: listeners receive the same value the property now
    /// holds.
    /// </summary>
    private void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    #endregion Implemented Properties From ILazyLoaderViewModel

    #region Overriden Props

    private void HandleNavigateBack(string targetScreen)
    {
        if (targetScreen == "ProjectsList")
        {
            LoadData();
        }
    }

    /// <summary>
    /// Builds a new five-character segment from a fresh Guid on every read, so two reads give
    /// different values.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);
    public IScreen HostScreen { get; }

    #endregion Overriden Props

    #region Public Props/Fields

    [Reactive] public SortProjectPopupViewModel SortProjectVm { get; set; }
    public PagedResultDto<GetAllProjectsDto> PagedResultProjectsList { get; set; }

    public Interaction<AddProjectViewModel, AddProjectViewModel?> ShowDialog { get; }
    public Interaction<EditProjectViewModel, EditProjectViewModel?> ShowDialogEdit { get; }
    public Interaction<DeleteWindowViewModel, DeleteWindowViewModel?> ShowDialogDelete { get; }

    [Reactive] public int TotalPages { get; set; }
    [Reactive] public string PaginationText { get; set; }
    [Reactive] public bool CanGoToNextPage { get; set; }
    [Reactive] public bool CanGoToPreviousPage { get; set; }
    [Reactive] public int CurrentPage { get; set; }
    [Reactive] public string TotalItems { get; set; }

    public PagedResultDto<GetClientDto> PagedResultClientList { get; set; }

    [Reactive] public ObservableCollection<GetAllProjectsDto> ProjectsList { get; set; }

    [Reactive] public ObservableCollection<GetAllProjectsDto> DraftProjectsList { get; set; }

    [Reactive] public bool IsDraftList { get; set; }

    [Reactive] public GetAllProjectsDto SelectedProject { get; set; }

    [Reactive] public GetAllProjectsDto SelectedDraftProject { get; set; }

    [Reactive] public int SelectedTabIndex { get; set; }

    #endregion Public Props/Fields

    #region Commands Declaration

    public ICommand AddProjectCommand { get; }
    public ICommand EditProjectCommand { get; }
    public ICommand DeleteProjectCommand { get; }
    public ICommand PrintProjectCommand { get; }
    public ICommand SelectAllCheckBoxCommand { get; }
    public ICommand TabChangedCommand { get; set; }
    public ICommand SelectionCommand { get; }
    public ICommand NextPageCommand { get; }
    public ICommand PreviousPageCommand { get; }

    #endregion Commands Declaration

    #region View Methods

    private readonly ISupplierAppService _supplierAppService;
    private readonly IPrintService _printService;

    /// <summary>
    /// Declared async void, so callers cannot await it: code after a LoadData call runs before the
    /// new page has arrived.
    /// </summary>
    public async void LoadData()
    {
        Loaded(false);

        // Example: with PageSize 10 and CurrentPage 3, skip is 20, so the service is asked for
        // rows 21 to 30.
        var skip = (CurrentPage - 1) * PageSize;

        var input = new GetAllProjectsInputDto
        {
            MaxResultCount = PageSize,
            SkipCount = skip,
            IsDraft = IsDraftList
        };

        var cpProjectList = await ApplicationServiceProvider.ProjectAppService.GetAllProjectsAsync(input);

        // When the service returns null, the previous list, counts and TotalPages stay as they
        // were, but Loaded(true) still runs.
        if (cpProjectList != null)
        {
            ProjectsList = new ObservableCollection<GetAllProjectsDto>(cpProjectList.Items);
            OverAllCount = cpProjectList.TotalCount;
            // Rounds up so a partial last page counts: 25 projects with PageSize 10 give 3 pages;
            // 0 projects give 0 pages, which leaves CanGoToNextPage false.
            TotalPages = (int)Math.Ceiling(OverAllCount / (double)PageSize);
            // Compares the rows on this page with the overall count, for example "Showing 5 out of
            // 25" on the third page of that case.
            TotalItems = $"Showing {ProjectsList.Count} out of {OverAllCount}";
        }

        Loaded(true);
    }

    private void TabChanged()
    {
        // Switches between regular and draft projects; the value is sent as IsDraft on the next
        // LoadData.
        IsDraftList = !IsDraftList;
    }

    private async Task<ProjectLocal> GetProjectFromDb(Guid id)
    {
        var dtoP = await ApplicationServiceProvider.ProjectAppService.GetAsync(new EntityDto<Guid>(id));
        // Maps the service DTO to the local model that AddProjectViewModel works with.
        var project = ObjectMapper.Map<ProjectLocal>(dtoP);

        return project;
    }

    private async Task NavigateToProjectOverviewPage()
    {
        if (SelectedProject != null)
        {
            // The overview page receives only Id, Name, Address and Description copied from the
            // list row, together with the print service, the project service and the same host
            // screen.
            await HostScreen.Router
                .Navigate.Execute(new ProjectViewModel(_printService, new()
                {
                    Id = SelectedProject.Id,
                    Name = SelectedProject.Name,
                    Address = SelectedProject.Address,
                    Description = SelectedProject.Description
                }, HostScreen, _projectAppService)
            );

            // Clearing the selection lets the user pick the same project again and still raise a
            // change.
            SelectedProject = null;
        }
    }

    private void UpdatePageNavigationStatus()
    {
        // Recomputed on every CurrentPage or TotalPages change; with TotalPages 0 both flags are
        // false.
        CanGoToNextPage = CurrentPage < TotalPages;
        CanGoToPreviousPage = CurrentPage > 1;
    }

    private void NextPage()
    {
        if (!CanGoToNextPage) return;

        // Changing CurrentPage also triggers LoadData through the subscription made in
        // InitializeAsync, in addition to the explicit call below.
        ++CurrentPage;
        LoadData();
    }

    private void PreviousPage()
    {
        if (!CanGoToPreviousPage) return;

        --CurrentPage;
        LoadData();
    }

    #endregion View methods

    #region Delete method
    /// <summary>
    /// Deletes the project and then its dependent records, one awaited call at a time, inside a
    /// busy indicator. If any call throws, the later removals, the list update notification and the
    /// busy reset are skipped.
    /// </summary>
    private async Task DeleteProject(GetProjectDto project)
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        await _projectAppService.DeleteAsync(project);

        //Delete Payments of the project
        await ApplicationServiceProvider.CashierAppService.RemovedPaymentsByProjectId(project.Id);

        //Delete supplierProjects
        await ApplicationServiceProvider.SupplierProjectAppService.RemovedSupplierProjectByProjectId(project.Id);

        //Delete apartments
        await ApplicationServiceProvider.ApartmentAppService.RemovedApartmentsByProjectId(project.Id);

        //Delete parkings
        await ApplicationServiceProvider.ParkingAppService.RemovedParkingByProjectId(project.Id);

        //Delete blocs
        await ApplicationServiceProvider.BlocAppService.RemovedBlocByProjectId(project.Id);

        //Delete premises
        await ApplicationServiceProvider.PremiseAppService.RemovedLocalByProjectId(project.Id);

        // Tells other listeners that the project list changed before the busy indicator is
        // cleared.
        ServiceNotifications.Instance.RaiseProjectsListUpdate();

        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        // Writes an audit log entry for the deletion after the busy indicator has been cleared.
        ApplicationServiceProvider.UserAppService
            .SaveAuditLogs("Delete Project", "Project.Project.Service");
    }
    #endregion Delete method

    #region Sort method

    /// <summary>
    /// Reorders only the rows already loaded for the current page, in memory; the next LoadData
    /// replaces them with the service's order. OrderBy and OrderByDescending are stable, so ties
    /// keep their current relative order. An unlisted sort type rebuilds the collection unchanged.
    /// </summary>
    public async Task SortProjects(SortType sortType)
    {
        Loaded(false);
        IEnumerable<GetAllProjectsDto> sortedList;
        switch (sortType)
        {
            case SortType.NameAscending:
                sortedList = ProjectsList.OrderBy(project => project.Name);
                break;
            case SortType.NameDescending:
                sortedList = ProjectsList.OrderByDescending(project => project.Name);
                break;
            case SortType.TotalAmountIncreasing:
                sortedList = ProjectsList.OrderBy(project => project.OverAllTotal);
                break;
            case SortType.TotalAmountDecreasing:
                sortedList = ProjectsList.OrderByDescending(project => project.OverAllTotal);
                break;
            case SortType.NumberOfBlocsIncreasing:
                sortedList = ProjectsList.OrderBy(project => project.BlocksQty);
                break;
            case SortType.NumberOfBlocsDecreasing:
                sortedList = ProjectsList.OrderByDescending(project => project.BlocksQty);
                break;
            default:
                sortedList = ProjectsList;
                break;
        }

        // Assigning a new collection, rather than reordering in place, raises the property change
        // that the view binds to.
        ProjectsList = new ObservableCollection<GetAllProjectsDto>(sortedList);
        Loaded(true);
    }

    #endregion Sort method
}
