using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Statistics;
using CytaVex.Repositories.Projects.Dto;
using Splat;

namespace CytaVex.Modules.Promotions.ViewModels.ProjectsList;

/// <summary>
/// The programmes page: running projects (paged, searched, sorted by column), drafts and the
/// advanced unit search, as three tabs. Picking a project opens its page.
/// </summary>
public class ProjectListViewModel : PagedListViewModelBase, IRoutableViewModel
{
    #region Constructors and private Fields

    private readonly IProjectAppService _projectAppService;
    private readonly IProjectStatisticsAppService _projectStatisticsAppService;
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Project" };

    /// <summary>Design-time instance for the previewer.</summary>
    public ProjectListViewModel()
    {
    }

    public ProjectListViewModel(IProjectAppService projectAppService,
        IProjectStatisticsAppService projectStatisticsAppService,
        IScreen? screen = null,
        int? selectedTabItemIndex = null
    )
    {
        _projectAppService = projectAppService;
        _projectStatisticsAppService = projectStatisticsAppService;
        // Falls back to the IScreen registered in the Splat locator when none is passed in.
        HostScreen = screen ?? Locator.Current.GetService<IScreen>()!;

        ShowDialogDelete = new Interaction<ConfirmationViewModel, ConfirmationViewModel>();

        // A null project opens the wizard for a new project; EditProjectCommand reuses the same
        // wizard with a loaded project.
        AddProjectCommand = ReactiveCommand.CreateFromTask(() => OpenWizardAsync(null));

        EditProjectCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(x => OpenWizardAsync(x.Id));

        DeleteProjectCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(async x =>
        {
            // Deletion is passed as a callback, so it runs only if the dialog confirms it.
            await ShowDialogDelete.Handle(new ConfirmationViewModel(
                () => DeleteProject(x),
                LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
                ConfirmationNature.Delete));
        });

        PrintProjectCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(x =>
            ApplicationServiceProvider.CreatePerCallService<CytaVex.Print.Documents.ISheetDocumentService>()
                .OpenProjectAttestationAsync(x));

        PrintLetterCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(x =>
            CompanyDocumentPicker.OpenAsync("project",
                key => ApplicationServiceProvider
                    .CreatePerCallService<CytaVex.Print.Documents.ICompanyLetterService>()
                    .OpenForProjectAsync(key, x)));

        RecalculateProjectCommand = ReactiveCommand.CreateFromTask<GetAllProjectsDto>(async x =>
        {
            await _projectStatisticsAppService.UpdateProjectStatisticsAsync(x.Id);
            await LoadData();
        });

        ExportCommand = ReactiveCommand.CreateFromTask(Export);

        SelectTabCommand = ReactiveCommand.Create<string>(index =>
        {
            SelectedTabIndex = int.Parse(index);
        });

        SortProjectVm = new SortProjectPopupViewModel(this);

        CurrentPage = 1;
        Columns = DeclareColumns();
        SelectedTabIndex = selectedTabItemIndex ?? 0;

        // A new search starts again from page 1, 300 ms after the last keystroke.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(300))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
                CurrentPage = 1;
                _ = LoadData();
            });

        // The drafts tab loads its list when it is shown.
        this.WhenAnyValue(x => x.SelectedTabIndex)
            .Where(index => index == 1)
            .Subscribe(index => { _ = LoadDrafts(); });

        // Resetting SelectedProject to null after opening is dropped by WhereNotNull, so the same
        // row can be picked a second time.
        this.WhenAnyValue(x => x.SelectedProject)
            .WhereNotNull()
            .Subscribe(async _ => { await NavigateToProjectOverviewPage(SelectedProject); });
        this.WhenAnyValue(x => x.SelectedDraftProject)
            .WhereNotNull()
            .Subscribe(async draft =>
            {
                SelectedDraftProject = null;
                await OpenWizardAsync(draft.Id);
            });

        BeginLoading();
    }

    private static ListColumnSet DeclareColumns()
    {
        return new ListColumnSet(
            "projects", "Name", false,
            new ColumnOption("Name", "Name", true, true, true),
            new ColumnOption("NumberOfBlocs", "NumberOfBlocs", true),
            new ColumnOption("Total", "Total", true),
            new ColumnOption("Status", "Status", true),
            new ColumnOption("Progress", "Progress", true, false, false));
    }

    #endregion Constructors and private Fields

    #region Overriden Props

    /// <summary>
    /// Every read produces a new 5-character segment, so it is never stable between reads.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);
    public IScreen HostScreen { get; }

    #endregion Overriden Props

    #region Public Props/Fields

    [Reactive] public SortProjectPopupViewModel SortProjectVm { get; set; }

    public Interaction<ConfirmationViewModel, ConfirmationViewModel> ShowDialogDelete { get; }

    [Reactive] public string SearchText { get; set; } = string.Empty;

    [Reactive] public ObservableCollection<GetAllProjectsDto> ProjectsList { get; set; } = new();

    [Reactive] public ObservableCollection<GetAllProjectsDto> DraftProjectsList { get; set; } = new();

    [Reactive] public GetAllProjectsDto SelectedProject { get; set; }

    [Reactive] public GetAllProjectsDto SelectedDraftProject { get; set; }

    [Reactive] public int SelectedTabIndex { get; set; }

    private AdvancedProjectSearchTabViewModel _advancedProjectSearchVm;

    /// <summary>The search tab's view model, made the first time the tab reads it.</summary>
    public AdvancedProjectSearchTabViewModel AdvancedProjectSearchVm =>
        _advancedProjectSearchVm ??= ApplicationServiceProvider.CreateInstance<AdvancedProjectSearchTabViewModel>();

    #endregion Public Props/Fields

    #region Commands Declaration

    public ICommand AddProjectCommand { get; }
    public ICommand EditProjectCommand { get; }
    public ICommand DeleteProjectCommand { get; }
    public ICommand PrintProjectCommand { get; }
    public ICommand PrintLetterCommand { get; }
    public ICommand RecalculateProjectCommand { get; }
    public ICommand ExportCommand { get; }
    public ICommand SelectTabCommand { get; }

    #endregion Commands Declaration

    #region View Methods

    protected override Task LoadPageAsync() => LoadRunningProjects();

    /// <summary>
    /// Reloads the page shown, waiting for it; the list view calls it after a deletion.
    /// </summary>
    public Task LoadData() => WhileLoadingAsync(LoadPageAsync);

    private async Task LoadRunningProjects()
    {
        var sort = CurrentSort;
        var input = new GetAllProjectsInputDto
        {
            MaxResultCount = PageSize,
            SkipCount = PageSkipCount,
            IsDraft = false,
            Keyword = SearchText,
            SortKey = sort?.Key,
            SortDescending = sort?.IsDescending ?? false
        };

        var cpProjectList = await _projectAppService.GetAllProjectsAsync(input);

        // On a null result the previous list and counts stay as they were.
        if (cpProjectList != null)
        {
            ProjectsList = new ObservableCollection<GetAllProjectsDto>(cpProjectList.Items);
            UpdatePagingTotals(cpProjectList.TotalCount, ProjectsList.Count);
        }
    }

    private async Task LoadDrafts()
    {
        try
        {
            var drafts = await _projectAppService.GetAllDraftedProjects();
            DraftProjectsList = new ObservableCollection<GetAllProjectsDto>(drafts?.Items ?? []);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Loading the draft projects");
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>
    /// Opens the project wizard in the side panel and reloads both lists once it closes.
    /// </summary>
    private async Task OpenWizardAsync(Guid? id)
    {
        await ShowWizardAsync(id);
        await LoadData();
        if (SelectedTabIndex == 1)
            await LoadDrafts();
    }

    /// <summary>
    /// Opens the project wizard in the side panel until it closes: on a new project, or on the
    /// project <paramref name="id"/> with its blocs, locals and parkings, read in a context of its
    /// own so that what was saved since shows. The programme page's pencil opens it too.
    /// </summary>
    internal static async Task ShowWizardAsync(Guid? id)
    {
        var project = id is { } key
            ? await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().GetProjectById(key)
            : null;
        var wizard = (AddEditProjectViewModel)ApplicationServiceProvider
            .CreateInstance(typeof(AddEditProjectViewModel), project!);
        await SlidingContentService.Instance.OpenSlidingContentAsync(wizard);
    }

    private async Task NavigateToProjectOverviewPage(GetAllProjectsDto row)
    {
        // A zero timeout drops a second pick while the first project page is being opened.
        if (row is null || !await _navigationLock.WaitAsync(0))
            return;

        try
        {
            var project = await _projectAppService.GetProjectById(row.Id);
            if (project != null)
            {
                await HostScreen.Router.Navigate.Execute((ProjectViewModel)ApplicationServiceProvider
                    .CreateInstance(typeof(ProjectViewModel), project, HostScreen));
            }
        }
        finally
        {
            SelectedProject = null;
            _navigationLock.Release();
        }
    }

    private async Task Export()
    {
        try
        {
            await CsvExporter.ExportAsync(
                $"projects-{DateTime.Now:yyyyMMdd}.csv",
                ["Projet", "Adresse", "Blocs", "Total", "Statut"],
                ProjectsList.Select(p => (IReadOnlyList<object?>)[p.Name, p.Address, p.BlocksQty, p.OverAllTotal, p.CurrentProjectStatus]));
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    #endregion View methods

    #region Delete method

    private async Task DeleteProject(GetAllProjectsDto project)
    {
        if (await DeleteProject(_projectAppService, project.Id, this))
            await LoadData();
    }

    /// <summary>
    /// The service refuses a project that still has sales or payments; its message is shown on
    /// <paramref name="screen"/>, the list or the programme's page. True once deleted.
    /// </summary>
    internal static async Task<bool> DeleteProject(IProjectAppService projects, Guid id, ViewModelBase screen)
    {
        var (ok, message) = await projects.CheckIfProjectCanBeDeleted(id);
        if (!ok)
        {
            screen.DisplayError(LanguageLocalizer.Instance[message]);
            return false;
        }

        await projects.DeleteAsync(id);
        return true;
    }

    #endregion Delete method

    #region Sort method

    /// <summary>
    /// Sorts only the rows of the current page in memory; the next load replaces them in server
    /// order.
    /// </summary>
    public void SortProjects(SortType sortType)
    {
        IEnumerable<GetAllProjectsDto> sortedList = sortType switch
        {
            SortType.NameAscending => ProjectsList.OrderBy(project => project.Name),
            SortType.NameDescending => ProjectsList.OrderByDescending(project => project.Name),
            SortType.TotalAmountIncreasing => ProjectsList.OrderBy(project => project.OverAllTotal),
            SortType.TotalAmountDecreasing => ProjectsList.OrderByDescending(project => project.OverAllTotal),
            SortType.NumberOfBlocsIncreasing => ProjectsList.OrderBy(project => project.BlocksQty),
            SortType.NumberOfBlocsDecreasing => ProjectsList.OrderByDescending(project => project.BlocksQty),
            _ => ProjectsList
        };

        // A new collection is assigned so the reactive setter notifies the view.
        ProjectsList = new ObservableCollection<GetAllProjectsDto>(sortedList);
    }

    #endregion Sort method
}
