/*
 * Drives the construction-task screen for one selected carrier: a paged, filterable task list, and
 * for that site its phase cards, progress and cost totals, milestones, acts panel and a
 * Gantt-style timeline. The constructor creates the commands and property subscriptions;
 * OnLoadAsync fills the assignee options and applies the preselected carrier while
 * `_isInitializing` holds the reload subscriptions back, then loads phases and tasks once.
 * LoadPhasesAsync rereads the site-level data and LoadAsync rereads the current task page, and
 * most actions call one or both after their service call succeeds. Both compare SelectedCarrier
 * with the carrier they started with after their reads, so a site left mid-load never overwrites
 * the newer one. Task and phase editors open in sliding panels behind a single-slot semaphore.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Controls;
using CytaVex.Allocations;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Domain;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Purchases;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

public partial class ConstructionTasksViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IConstructionAppService _construction;
    /// <summary>
    /// Carrier copied into SelectedCarrier during OnLoadAsync; when null no site is selected, and
    /// LoadPhasesAsync then clears all site-level data.
    /// </summary>
    private readonly CarrierRef? _preselectedCarrier;
    private readonly IProjectAppService _projects;
    private readonly IUserAppService _users;
    /// <summary>
    /// One slot, taken with a zero timeout by OpenTaskEditorAsync and OpenPhaseEditorAsync, so a
    /// second open request while an editor is showing returns at once instead of queuing behind it.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// True until the first block of OnLoadAsync ends or ReportLoadFailureAsync runs; while true,
    /// the carrier, filter and search subscriptions do not reload, so the values set during
    /// initialization do not start loads ahead of the explicit ones.
    /// </summary>
    private bool _isInitializing = true;
    /// <summary>
    /// Last phase and milestone lists read for the selected site, kept so BuildTimeline can rebuild
    /// the timeline when ViewMode changes without calling the service again.
    /// </summary>
    private List<ConstructionPhaseDto> _datedPhases = [];
    private List<ConstructionMilestoneDto> _datedMilestones = [];

    protected override IReadOnlyCollection<string> WatchedEntities { get; } = new[]
    {
        "ConstructionTask"
    };

    /// <summary>
    /// Builds every command, then the subscriptions, then the column set, and finally calls
    /// BeginLoading, so the subscriptions are in place before any loading is started.
    /// </summary>
    public ConstructionTasksViewModel(IConstructionAppService construction,
        IProjectAppService projects,
        IUserAppService users,
        IScreen? screen = null,
        CarrierRef? preselectedCarrier = null)
    {
        _construction = construction;
        _projects = projects;
        _users = users;
        HostScreen = screen;
        _preselectedCarrier = preselectedCarrier;
        RefreshCommand = ReactiveCommand.CreateFromTask(RefreshAsync);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        OpenSiteCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(OpenSiteAsync);
        OpenSupplierCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(OpenSupplierAsync);
        OpenOrderCommand = ReactiveCommand.CreateFromTask<ConstructionOrderDto>(OpenOrderAsync);
        // Every filter command goes back to page 1 before loading, so the request starts from the
        // first matching row; filters only touch the task page, so phases are not reloaded.
        ApplyFiltersCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        // FirstOrDefault picks the "All" entry of each list, whose value is null, which turns
        // HasStatusFilter and HasAssigneeFilter false; AssigneeOptions is empty until OnLoadAsync
        // fills it, so before then AssigneeFilter becomes null, which has the same effect.
        ResetFiltersCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            StatusFilter = StatusOptions.FirstOrDefault();
            AssigneeFilter = AssigneeOptions.FirstOrDefault();
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        ClearStatusFilterCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            StatusFilter = StatusOptions.FirstOrDefault();
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        ClearAssigneeFilterCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            AssigneeFilter = AssigneeOptions.FirstOrDefault();
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        NewTaskCommand = ReactiveCommand.CreateFromTask(NewTaskAsync);
        NewPhaseCommand = ReactiveCommand.CreateFromTask(NewPhaseAsync);
        EditWeightsCommand = ReactiveCommand.CreateFromTask(EditWeightsAsync);
        EditPhaseCommand = ReactiveCommand.CreateFromTask<ConstructionPhaseCard>(EditPhaseAsync);
        EditCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(EditTaskAsync);
        OrderCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(OrderTaskAsync);
        // Start and Complete both go through SetStatusAsync, which ignores rows that are not open.
        StartCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(row =>
            SetStatusAsync(row, ConstructionTaskStatus.InProgress));
        CompleteCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(row =>
            SetStatusAsync(row, ConstructionTaskStatus.Done));
        // Only opens the inline cancel prompt on a row that allows cancelling, and clears the
        // previous reason so the prompt starts empty; ConfirmCancelCommand makes the service call.
        BeginCancelCommand = ReactiveCommand.Create<ConstructionTaskRow>(row =>
        {
            if (row is not { CanCancel: true }) return;
            row.CancelReasonInput = string.Empty;
            row.IsCancelling = true;
        });
        DismissCancelCommand = ReactiveCommand.Create<ConstructionTaskRow>(row =>
        {
            if (row is not null) row.IsCancelling = false;
        });
        ConfirmCancelCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(ConfirmCancelAsync);
        // Same two-step pattern as cancelling: this only opens the force prompt with an empty
        // reason; ConfirmForceCommand does the work.
        BeginForceCommand = ReactiveCommand.Create<ConstructionTaskRow>(row =>
        {
            if (row is not { CanForce: true }) return;
            row.ForceReasonInput = string.Empty;
            row.IsForcing = true;
        });
        DismissForceCommand = ReactiveCommand.Create<ConstructionTaskRow>(row =>
        {
            if (row is not null) row.IsForcing = false;
        });
        ConfirmForceCommand = ReactiveCommand.CreateFromTask<ConstructionTaskRow>(ConfirmForceAsync);
        ToggleTimelineCommand = ReactiveCommand.Create(() =>
        {
            ViewMode = ViewMode == ListViewMode.Gantt ? ListViewMode.Table : ListViewMode.Gantt;
        });
        // WhenAnyValue emits the current value on subscription, so this also runs once in the
        // constructor and builds a timeline from the empty cached lists; the visibility properties
        // are computed from ViewMode, so they have to be raised by hand.
        this.WhenAnyValue(x => x.ViewMode).Subscribe(_ =>
        {
            BuildTimeline();
            this.RaisePropertyChanged(nameof(IsListVisible));
            this.RaisePropertyChanged(nameof(IsTimelineVisible));
            this.RaisePropertyChanged(nameof(IsTaskGridVisible));
            this.RaisePropertyChanged(nameof(IsTaskEmptyVisible));
        });
        // Opens the photos panel with the card's phase id and name; its result is not read and
        // nothing is reloaded afterwards.
        PhotosCommand = ReactiveCommand.CreateFromTask<ConstructionPhaseCard>(async card =>
        {
            if (card is null) return;
            var viewModel = (PhasePhotosViewModel)ApplicationServiceProvider.CreateInstance(
                // COUPLAGE-OK: fenêtre coulissante propre au module.
                typeof(PhasePhotosViewModel), new PhasePhotosContext(card.Dto.Id, card.Name));
            await SlidingContentService.Instance.OpenSlidingContentAsync<PhasePhotosViewModel>(viewModel,
                false, false, true, true);
        });
        ConfirmCorrectionCommand = ReactiveCommand.CreateFromTask<ConstructionPhaseCard>(ConfirmCorrectionAsync);
        // Defaults the new milestone to today and to the first phase card; with no phases the
        // phase is null and AddMilestoneAsync returns without saving.
        BeginAddMilestoneCommand = ReactiveCommand.Create(() =>
        {
            NewMilestoneName = string.Empty;
            NewMilestoneDate = DateTime.Today;
            NewMilestonePhase = Phases.FirstOrDefault();
            IsAddingMilestone = true;
        });
        DismissAddMilestoneCommand = ReactiveCommand.Create(() => { IsAddingMilestone = false; });
        AddMilestoneCommand = ReactiveCommand.CreateFromTask(AddMilestoneAsync);
        BeginReachCommand = ReactiveCommand.Create<ConstructionMilestoneRow>(row =>
        {
            if (row is not { CanReach: true }) return;
            row.ReachedInput = DateTime.Today;
            row.IsReaching = true;
        });
        DismissReachCommand = ReactiveCommand.Create<ConstructionMilestoneRow>(row =>
        {
            if (row is not null) row.IsReaching = false;
        });
        ConfirmReachCommand = ReactiveCommand.CreateFromTask<ConstructionMilestoneRow>(ConfirmReachAsync);
        ConfigureInstalmentsCommand = ReactiveCommand.CreateFromTask<ConstructionMilestoneRow>(ConfigureInstalmentsAsync);
        UndoReachCommand = ReactiveCommand.CreateFromTask<ConstructionMilestoneRow>(UndoReachAsync);
        DeleteMilestoneCommand = ReactiveCommand.CreateFromTask<ConstructionMilestoneRow>(DeleteMilestoneAsync);
        // Puts the card's percentage back to the stored Dto value, undoing the lowered value that
        // opened the correction prompt, and clears the reason.
        DismissCorrectionCommand = ReactiveCommand.Create<ConstructionPhaseCard>(card =>
        {
            if (card is null) return;
            card.IsCorrecting = false;
            card.CorrectionReasonInput = string.Empty;
            card.ProgressPercent = card.Dto.ProgressPercent;
        });
        // PhaseWarning is reactive but HasPhaseWarning is computed from it, so it is raised
        // explicitly.
        DismissWarningCommand = ReactiveCommand.Create(() =>
        {
            PhaseWarning = string.Empty;
            this.RaisePropertyChanged(nameof(HasPhaseWarning));
        });
        this.WhenAnyValue(x => x.SelectedCarrier).Subscribe(_ => this.RaisePropertyChanged(nameof(HasSelectedProject)));
        this.WhenAnyValue(x => x.Acts).Subscribe(_ => this.RaisePropertyChanged(nameof(HasActs)));
        // Skip(1) drops the value emitted on subscription; every later carrier change reloads
        // phases and tasks from page 1, except the change made inside OnLoadAsync, which
        // `_isInitializing` stops.
        this.WhenAnyValue(x => x.SelectedCarrier).Skip(1).Subscribe(project =>
        {
            if (_isInitializing) return;
            CurrentPage = 1;
            _ = ReloadProjectAsync();
        });
        // RaiseFilterState runs even during initialization, so the filter summary reflects the
        // AssigneeFilter set by OnLoadAsync; only the reload is held back.
        this.WhenAnyValue(x => x.StatusFilter).Skip(1).Subscribe(status =>
        {
            RaiseFilterState();
            if (_isInitializing) return;
            CurrentPage = 1;
            _ = LoadAsync();
        });
        this.WhenAnyValue(x => x.AssigneeFilter).Skip(1).Subscribe(assignee =>
        {
            RaiseFilterState();
            if (_isInitializing) return;
            CurrentPage = 1;
            _ = LoadAsync();
        });
        // Throttle keeps only the last text of a burst typed within 250 ms, e.g. typing five
        // letters quickly gives one reload; it emits on a background scheduler, so ObserveOn
        // brings the reload back to the UI thread.
        this.WhenAnyValue(x => x.SearchText).Skip(1).Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler).Subscribe(text =>
            {
                if (_isInitializing) return;
                CurrentPage = 1;
                _ = LoadAsync();
            });
        Columns = DeclareColumns();
        BeginLoading();
    }

    private static ListColumnSet DeclareColumns() => new(
        "ConstructionTasks", null, false, new[]
        {
            new ColumnOption("Title", "Title", true, true, true),
            new ColumnOption("Site", "ConstructionSite", true, false, false),
            new ColumnOption("Phase", "ConstructionPhase", true, false, true),
            new ColumnOption("Assignee", "AssignedTo", true, false, false),
            new ColumnOption("Period", "Period", true, false, true),
            new ColumnOption("Status", "Status", true, false, true)
        });

    public IScreen? HostScreen { get; }

    /// <summary>
    /// Returns the first five characters of a new GUID on every read, so the segment differs each
    /// time it is asked for.
    /// </summary>
    public string? UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    /// <summary>
    /// Assignee options are an "All" entry with a null id followed by the users sorted by full
    /// name. AssigneeFilter and SelectedCarrier are set while `_isInitializing` is still true, so
    /// their subscriptions skip loading. The finally block clears the flag even if GetAllUsers
    /// throws; in that case the exception leaves before the two loads run. On success, phases load
    /// before the task page.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        try
        {
            var users = await _users.GetAllUsers();
            AssigneeOptions = new List<ConstructionAssigneeOption>
            {
                new(null, LanguageLocalizer.Instance["All"])
            }.Concat(users.OrderBy(u => u.FullName)
                .Select(u => new ConstructionAssigneeOption(u.Id, u.FullName))).ToList();
            AssigneeFilter = AssigneeOptions.FirstOrDefault();
            SelectedCarrier = _preselectedCarrier;
        }
        finally
        {
            _isInitializing = false;
        }
        await LoadPhasesAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Also clears `_isInitializing`, so filter, search and carrier changes can still reload after
    /// a failed initialization.
    /// </summary>
    protected override Task ReportLoadFailureAsync(Exception exception)
    {
        AppLog.Error(exception, "Construction tasks initialization failed");
        _isInitializing = false;
        DisplayLoadError(exception.Message);
        return Task.CompletedTask;
    }

    #region Avancement de chantier

    /// <summary>
    /// The progress and cost properties below are computed and not reactive themselves;
    /// RaiseProgressState raises them after Progress or SiteCost is replaced.
    /// </summary>
    [Reactive] public ConstructionProgressDto? Progress { get; set; }
    [Reactive] public SiteActsViewModel? Acts { get; set; }
    public bool HasActs => Acts is not null;
    public bool HasProgress => Progress is { PhaseCount: > 0 };
    /// <summary>
    /// With no progress read yet, the text and bar show 0.
    /// </summary>
    public string ProgressText => Percent.Format(Progress?.ProgressPercent ?? 0, 1);
    public double ProgressValue => (double)(Progress?.ProgressPercent ?? 0);
    public bool HasLatePhases => Progress is { LatePhaseCount: > 0 };

    public string LatePhasesText =>
        Plural.Sentence(Progress?.LatePhaseCount ?? 0, "PhasesLateOne", "PhasesLateMany");

    [Reactive] public ConstructionCostDto? SiteCost { get; set; }
    public bool HasSiteCost => SiteCost is { HasCommitment: true };
    public string SiteCommittedText => SiteCost is null ? string.Empty : Money.Exact(SiteCost.CommittedInclTax);
    public string SiteInvoicedText => SiteCost is null ? string.Empty : Money.Exact(SiteCost.InvoicedTotal);
    public string SitePaidText => SiteCost is null ? string.Empty : Money.Exact(SiteCost.PaidTotal);
    /// <summary>
    /// Amount still to invoice is the committed amount including tax minus the invoiced total, e.g.
    /// 12,000 committed and 9,500 invoiced gives 2,500; the flag below is true only when this
    /// difference is strictly positive, so an over-invoiced site shows a negative text but no flag.
    /// </summary>
    public string SiteToInvoiceText => SiteCost is null ? string.Empty : Money.Exact(SiteCost.CommittedInclTax - SiteCost.InvoicedTotal);
    public bool HasSiteSomethingToInvoice => SiteCost is not null && SiteCost.CommittedInclTax - SiteCost.InvoicedTotal > 0;

    /// <summary>
    /// Affiche le planning calé dans le temps des tâches plutôt que leur
    /// liste — les tâches sont la raison d'être de l'écran, le Gantt en
    /// est la vue « planning » (GanttView_Title).
    /// </summary>
    [Reactive] public ListViewMode ViewMode { get; set; } = ListViewMode.Table;

    public bool IsTimelineVisible => ViewMode == ListViewMode.Gantt;
    [Reactive] public SiteTimelineDto? Timeline { get; set; }
    public bool HasTimeline => Timeline is { IsEmpty: false };

    public bool HasUndatedPhases => Timeline is { UndatedPhaseCount: > 0 };

    public string UndatedPhasesText =>
        Timeline is null ? string.Empty : Plural.Sentence(Timeline.UndatedPhaseCount, "TimelineUndatedOne", "TimelineUndatedMany");

    public bool IsListVisible => ViewMode == ListViewMode.Table;
    /// <summary>
    /// In table mode exactly one of the grid and empty-state views is visible; in Gantt mode both
    /// are hidden.
    /// </summary>
    public bool IsTaskGridVisible => IsListVisible && HasTasks;
    public bool IsTaskEmptyVisible => IsListVisible && !HasTasks;

    /// <summary>
    /// Rebuilds from the cached dated lists, not from the service, then raises the computed
    /// properties that depend on the new timeline or on the view mode.
    /// </summary>
    private void BuildTimeline()
    {
        Timeline = SiteTimeline.Build(_datedPhases, _datedMilestones);
        foreach (var name in new[] { nameof(HasTimeline), nameof(HasUndatedPhases),
                     nameof(UndatedPhasesText), nameof(IsListVisible),
                     nameof(IsTaskGridVisible), nameof(IsTaskEmptyVisible) })
            this.RaisePropertyChanged(name);
    }
    public bool HasSelectedProject => SelectedCarrier is not null;
    public bool HasNextMilestone => Progress?.NextMilestoneDate is not null;
    /// <summary>
    /// Fills the localized sentence with the milestone name and its date written as two-digit day,
    /// two-digit month and four-digit year.
    /// </summary>
    public string NextMilestoneText => Progress?.NextMilestoneDate is { } date
        ? string.Format(LanguageLocalizer.Instance["NextMilestoneOn"], Progress.NextMilestoneName,
            date.ToString("dd/MM/yyyy"))
        : string.Empty;

    #endregion

    #region Jalons

    /// <summary>
    /// Milestones is replaced as a whole on each reload; HasMilestones reads its Count and is
    /// raised by hand after each replacement.
    /// </summary>
    [Reactive] public ObservableCollection<ConstructionMilestoneRow> Milestones { get; set; } = new();
    public bool HasMilestones => Milestones.Count > 0;
    [Reactive] public bool IsAddingMilestone { get; set; }
    [Reactive] public string NewMilestoneName { get; set; } = string.Empty;
    /// <summary>
    /// Nullable because the date picker can be cleared; AddMilestoneAsync falls back to today when
    /// it is null.
    /// </summary>
    [Reactive] public DateTime? NewMilestoneDate { get; set; } = DateTime.Today;
    [Reactive] public ConstructionPhaseCard? NewMilestonePhase { get; set; }

    #endregion

    #region Propriétés & états

    [Reactive] public CarrierRef? SelectedCarrier { get; set; }
    [Reactive] public ObservableCollection<ConstructionPhaseCard> Phases { get; set; } = new();
    /// <summary>
    /// HasPhases and HasTasks are stored, not computed, and are set right after their collection is
    /// replaced.
    /// </summary>
    [Reactive] public bool HasPhases { get; set; }
    [Reactive] public ObservableCollection<ConstructionTaskRow> Tasks { get; set; } = new();
    [Reactive] public bool HasTasks { get; set; }
    [Reactive] public string SearchText { get; set; } = string.Empty;
    [Reactive] public string PhaseWarning { get; set; } = string.Empty;
    public bool HasPhaseWarning => !string.IsNullOrEmpty(PhaseWarning);
    /// <summary>
    /// The first entry, with a null value, stands for "no status filter"; the reset and clear
    /// commands rely on it staying first.
    /// </summary>
    public List<ConstructionTaskStatusOption> StatusOptions { get; } =
    [
        new(null, LanguageLocalizer.Instance["All"]),
        new(ConstructionTaskStatus.Todo, LanguageLocalizer.Instance["ConstructionTaskStatus_Todo"]),
        new(ConstructionTaskStatus.InProgress, LanguageLocalizer.Instance["ConstructionTaskStatus_InProgress"]),
        new(ConstructionTaskStatus.Done, LanguageLocalizer.Instance["ConstructionTaskStatus_Done"]),
        new(ConstructionTaskStatus.Cancelled, LanguageLocalizer.Instance["ConstructionTaskStatus_Cancelled"])
    ];
    [Reactive] public ConstructionTaskStatusOption? StatusFilter { get; set; }
    [Reactive] public List<ConstructionAssigneeOption> AssigneeOptions { get; set; } = new();
    [Reactive] public ConstructionAssigneeOption? AssigneeFilter { get; set; }

    #region Filtres (pagine dediee)

    /// <summary>Filtres actifs (tous sauf « Tous »).</summary>
    public bool HasStatusFilter => StatusFilter?.Value is not null;
    public bool HasAssigneeFilter => AssigneeFilter?.Value is not null;

    /// <summary>
    /// Counts active filters from 0 to 2, e.g. status Done with all assignees gives 1.
    /// </summary>
    public int ActiveFilterCount => (HasStatusFilter ? 1 : 0) + (HasAssigneeFilter ? 1 : 0);

    public bool HasActiveFilters => ActiveFilterCount > 0;

    public string StatusFilterLabel => StatusFilter?.Label ?? string.Empty;
    public string AssigneeFilterLabel => AssigneeFilter?.Label ?? string.Empty;

    public ReactiveCommand<Unit, Unit> ApplyFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearStatusFilterCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearAssigneeFilterCommand { get; }

    /// <summary>
    /// These summary properties are computed from StatusFilter and AssigneeFilter, so they are
    /// raised together whenever either filter changes or is reset.
    /// </summary>
    private void RaiseFilterState()
    {
        foreach (var n in new[]
                 {
                     nameof(ActiveFilterCount), nameof(HasActiveFilters),
                     nameof(HasStatusFilter), nameof(HasAssigneeFilter),
                     nameof(StatusFilterLabel), nameof(AssigneeFilterLabel)
                 })
            this.RaisePropertyChanged(n);
    }

    #endregion

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> OpenSiteCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> OpenSupplierCommand { get; }
    public ReactiveCommand<ConstructionOrderDto, Unit> OpenOrderCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> NewTaskCommand { get; }
    public ReactiveCommand<Unit, Unit> NewPhaseCommand { get; }
    public ReactiveCommand<Unit, Unit> EditWeightsCommand { get; }
    public ReactiveCommand<Unit, Unit> BeginAddMilestoneCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissAddMilestoneCommand { get; }
    public ReactiveCommand<Unit, Unit> AddMilestoneCommand { get; }
    public ReactiveCommand<ConstructionMilestoneRow, Unit> BeginReachCommand { get; }
    public ReactiveCommand<ConstructionMilestoneRow, Unit> DismissReachCommand { get; }
    public ReactiveCommand<ConstructionMilestoneRow, Unit> ConfirmReachCommand { get; }
    public ReactiveCommand<ConstructionMilestoneRow, Unit> DeleteMilestoneCommand { get; }
    public ReactiveCommand<ConstructionMilestoneRow, Unit> ConfigureInstalmentsCommand { get; }
    public ReactiveCommand<ConstructionMilestoneRow, Unit> UndoReachCommand { get; }
    public ReactiveCommand<ConstructionPhaseCard, Unit> ConfirmCorrectionCommand { get; }
    public ReactiveCommand<ConstructionPhaseCard, Unit> DismissCorrectionCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissWarningCommand { get; }
    public ReactiveCommand<ConstructionPhaseCard, Unit> EditPhaseCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> EditCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> OrderCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> StartCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> CompleteCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> BeginCancelCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> DismissCancelCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> ConfirmCancelCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> BeginForceCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> DismissForceCommand { get; }
    public ReactiveCommand<ConstructionTaskRow, Unit> ConfirmForceCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleTimelineCommand { get; }
    public ReactiveCommand<ConstructionPhaseCard, Unit> PhotosCommand { get; }

    #endregion

    /// <summary>
    /// Paging reloads go to LoadAsync only, leaving the phase and site data as they are.
    /// </summary>
    protected override Task LoadPageAsync() => LoadAsync();

    /// <summary>
    /// Looks up the entity type for the task's carrier kind in the carrier registry; a task without
    /// a carrier or a kind with no registered type returns silently, and errors are logged and
    /// shown without reloading.
    /// </summary>
    private async Task OpenSiteAsync(ConstructionTaskRow? row)
    {
        if (row is not { CanOpenSite: true }) return;
        try
        {
            if (row.Dto.Carrier is not { } carrier) return;
            var entityType = ApplicationServiceProvider.ResolveService<ICarrierRegistry>().EntityTypeOf(carrier.Kind);
            if (entityType is null) return;
            await ApplicationServiceProvider.ResolveService<IEntityUi>().OpenDetailAsync(
                new EntityRef(entityType, carrier.Id));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture du chantier de la tâche {TaskId}", row.Dto.Id);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Reloads the task page after the order view returns, so each row's cost and order list are
    /// read again.
    /// </summary>
    private async Task OpenOrderAsync(ConstructionOrderDto? order)
    {
        if (order is null) return;
        try
        {
            await ApplicationServiceProvider.ResolveService<IPurchaseOrderUiHost>().OpenOrderAsync(order.Id);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture du bon de commande {OrderId}", order.Id);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Reads SupplierId with no null check of its own, after the CanOpenSupplier gate; any
    /// exception from opening is logged and shown.
    /// </summary>
    private async Task OpenSupplierAsync(ConstructionTaskRow? row)
    {
        if (row is not { CanOpenSupplier: true }) return;
        try
        {
            await ApplicationServiceProvider.ResolveService<IEntityUi>()
                .OpenDetailAsync(new EntityRef("supplier", row.Dto.SupplierId!.Value));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture du fournisseur de la tâche {TaskId}", row.Dto.Id);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Phases first, then the task page; ReloadProjectAsync below performs the same two steps on a
    /// carrier change.
    /// </summary>
    private async Task RefreshAsync()
    {
        await LoadPhasesAsync();
        await LoadAsync();
    }

    private async Task ReloadProjectAsync()
    {
        await LoadPhasesAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Without a carrier, every site-level property is reset, including Acts, and the computed
    /// state is raised. With one, the acts view model is rebuilt only when it belongs to another
    /// site, so it keeps its state across reloads of the same site. Phases, progress, cost and
    /// milestones are then read one after another, each followed by a check that the site is still
    /// selected. Errors are logged and shown, leaving what was already assigned in place.
    /// </summary>
    private async Task LoadPhasesAsync()
    {
        try
        {
            if (SelectedCarrier is not { } carrier)
            {
                Phases = new ObservableCollection<ConstructionPhaseCard>();
                HasPhases = false;
                Progress = null;
                SiteCost = null;
                Milestones = new ObservableCollection<ConstructionMilestoneRow>();
                Acts = null;
                RaiseProgressState();
                this.RaisePropertyChanged(nameof(HasMilestones));
                return;
            }
            if (Acts?.Site != carrier)
                // COUPLAGE-OK: fenêtre coulissante propre au module.
                Acts = (SiteActsViewModel)ApplicationServiceProvider.CreateInstance(
                    typeof(SiteActsViewModel), new SiteActsContext(carrier));
            var phases = await _construction.GetPhasesAsync(carrier);
            // A site left while it loads drops what it read; the site chosen since loads its own.
            if (SelectedCarrier != carrier) return;
            // Cards are sorted by their Order value; each card gets a callback that starts
            // ApplyProgressAsync without awaiting it, so a change on a card never blocks the card
            // itself.
            Phases = new ObservableCollection<ConstructionPhaseCard>(phases.OrderBy(p => p.Order)
                .Select(p => new ConstructionPhaseCard(p, card => _ = ApplyProgressAsync(card))));
            HasPhases = Phases.Count > 0;
            var progress = await _construction.GetProgressAsync(carrier);
            if (SelectedCarrier != carrier) return;
            Progress = progress;
            var siteCost = await _construction.GetSiteCostAsync(carrier);
            if (SelectedCarrier != carrier) return;
            SiteCost = siteCost;
            RaiseProgressState();
            // One instalment read is made per milestone, one after another, so a site with 4
            // milestones costs 5 calls; only the count is kept on the row, and the site check runs
            // once after the loop.
            var milestones = await _construction.GetMilestonesAsync(carrier);
            var rows = new List<ConstructionMilestoneRow>();
            foreach (var dto in milestones)
            {
                var row = new ConstructionMilestoneRow(dto);
                var instalments = await _construction.GetMilestoneInstalmentsAsync(dto.Id);
                row.InstalmentCount = instalments.Count;
                rows.Add(row);
            }
            if (SelectedCarrier != carrier) return;
            Milestones = new ObservableCollection<ConstructionMilestoneRow>(rows);
            this.RaisePropertyChanged(nameof(HasMilestones));
            // The timeline cache is updated only after every read succeeded for the still-selected
            // site; the timeline is rebuilt now only when visible, otherwise the ViewMode
            // subscription builds it on the next switch.
            _datedPhases = phases;
            _datedMilestones = milestones;
            if (IsTimelineVisible) BuildTimeline();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des phases de chantier");
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Builds the request from the filters, sort and current page; blank search becomes null and
    /// other text is trimmed, e.g. "  slab " is sent as "slab". Loaded(true) in the finally block
    /// runs on success, failure and the early return alike.
    /// </summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            Loaded(false);
            var request = new PagedConstructionTaskRequestDto
            {
                Carrier = SelectedCarrier,
                AssigneeUserId = AssigneeFilter?.Value,
                Status = StatusFilter?.Value,
                Search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending == true
            };
            var page = await _construction.GetPagedAsync(request);
            // Compares with the carrier captured in the request, so a page fetched for a site left
            // during the call is dropped.
            if (SelectedCarrier != request.Carrier) return;
            Tasks = new ObservableCollection<ConstructionTaskRow>(page.Items.Select(t => new ConstructionTaskRow(t)));
            HasTasks = Tasks.Count > 0;
            this.RaisePropertyChanged(nameof(IsTaskGridVisible));
            this.RaisePropertyChanged(nameof(IsTaskEmptyVisible));
            // Subcontracted rows get two more reads each, cost and purchase orders, one row after
            // another; the rows are already shown, so their costs fill in afterwards.
            foreach (var row in Tasks.Where(row => row.IsSubcontracted))
            {
                row.Cost = await _construction.GetTaskCostAsync(row.Dto.Id);
                row.Orders = new ObservableCollection<ConstructionOrderDto>(
                    await _construction.GetTaskOrdersAsync(row.Dto.Id));
                row.RaiseCostChanged();
            }
            UpdatePagingTotals(page.TotalCount, Tasks.Count);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des tâches de chantier");
            DisplayError(ex.Message);
            // The exception message is looked up as a localization key before being shown as the
            // load error.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            Loaded(true);
        }
    }

    /// <summary>
    /// Lowering a phase below its stored percentage needs a reason: with, say, 60 stored and 40 on
    /// the card and no reason, the correction prompt opens and nothing is sent;
    /// ConfirmCorrectionAsync calls back here once a reason is typed. Raising or keeping the value
    /// is sent with a null reason. On success the prompt is cleared, a warning lists the titles of
    /// tasks still open, joined by ", ", and phases are reloaded, which rebuilds every card. On
    /// failure the card keeps its edited value and prompt.
    /// </summary>
    private async Task ApplyProgressAsync(ConstructionPhaseCard? card)
    {
        if (card is null) return;
        if (card.ProgressPercent < card.Dto.ProgressPercent &&
            string.IsNullOrWhiteSpace(card.CorrectionReasonInput))
        {
            card.IsCorrecting = true;
            return;
        }
        try
        {
            var result = await _construction.SetPhaseProgressAsync(card.Id, card.ProgressPercent,
                string.IsNullOrWhiteSpace(card.CorrectionReasonInput) ? null : card.CorrectionReasonInput);
            card.IsCorrecting = false;
            card.CorrectionReasonInput = string.Empty;
            PhaseWarning = result.OpenTasks.Count > 0
                ? string.Format(LanguageLocalizer.Instance["PhaseDoneWithOpenTasks"],
                    string.Join(", ", result.OpenTasks.Select(t => t.Title)))
                : string.Empty;
            this.RaisePropertyChanged(nameof(HasPhaseWarning));
            await LoadPhasesAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Avancement de la phase {Phase}", card.Name);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Needs a phase and a non-blank name, otherwise returns and leaves the prompt open; Guid.Empty
    /// is passed as the id, and the prompt closes only after the save succeeds.
    /// </summary>
    private async Task AddMilestoneAsync()
    {
        if (NewMilestonePhase is null || string.IsNullOrWhiteSpace(NewMilestoneName)) return;
        try
        {
            await _construction.SaveMilestoneAsync(Guid.Empty, NewMilestonePhase.Id, NewMilestoneName,
                NewMilestoneDate ?? DateTime.Today);
            IsAddingMilestone = false;
            await LoadPhasesAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ajout d'un jalon de chantier");
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// An empty reached date falls back to today; the reach prompt closes only after the service
    /// call succeeds.
    /// </summary>
    private async Task ConfirmReachAsync(ConstructionMilestoneRow? row)
    {
        if (row is null) return;
        try
        {
            await _construction.ReachMilestoneAsync(row.Id, row.ReachedInput ?? DateTime.Today);
            row.IsReaching = false;
            await LoadPhasesAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Jalon atteint");
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Needs a selected carrier; phases are reloaded after the instalments panel closes whatever it
    /// returned, so the instalment counts on the milestone rows are read again.
    /// </summary>
    private async Task ConfigureInstalmentsAsync(ConstructionMilestoneRow? row)
    {
        if (row is null || SelectedCarrier is not { } carrier) return;
        var context = new MilestoneInstalmentsContext(carrier.Id, row.Id, row.Name);
        // COUPLAGE-OK: fenêtre coulissante propre au module.
        var viewModel = (MilestoneInstalmentsViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(MilestoneInstalmentsViewModel), context);
        await SlidingContentService.Instance.OpenSlidingContentAsync<MilestoneInstalmentsViewModel>(viewModel,
            false, false, true, false);
        await LoadPhasesAsync();
    }

    private async Task UndoReachAsync(ConstructionMilestoneRow? row)
    {
        if (row is null) return;
        try
        {
            await _construction.UndoMilestoneAsync(row.Id);
            await LoadPhasesAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Annulation de l'atteinte d'un jalon");
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// ConfirmedDeletion receives the message and the delete call; phases are reloaded only when it
    /// returns true.
    /// </summary>
    private async Task DeleteMilestoneAsync(ConstructionMilestoneRow? row)
    {
        if (row is null) return;
        try
        {
            if (await ConfirmedDeletion.AskAsync(
                    string.Format(LanguageLocalizer.Instance["DeleteMilestoneConfirmFormat"], row.Name),
                    () => _construction.DeleteMilestoneAsync(row.Id)))
                await LoadPhasesAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Suppression d'un jalon");
            DisplayError(ex.Message);
        }
    }

    private void RaiseProgressState()
    {
        this.RaisePropertyChanged(nameof(HasProgress));
        this.RaisePropertyChanged(nameof(ProgressText));
        this.RaisePropertyChanged(nameof(ProgressValue));
        this.RaisePropertyChanged(nameof(HasLatePhases));
        this.RaisePropertyChanged(nameof(LatePhasesText));
        this.RaisePropertyChanged(nameof(HasNextMilestone));
        this.RaisePropertyChanged(nameof(NextMilestoneText));
        this.RaisePropertyChanged(nameof(HasSiteCost));
        this.RaisePropertyChanged(nameof(SiteCommittedText));
        this.RaisePropertyChanged(nameof(SiteInvoicedText));
        this.RaisePropertyChanged(nameof(SitePaidText));
        this.RaisePropertyChanged(nameof(SiteToInvoiceText));
        this.RaisePropertyChanged(nameof(HasSiteSomethingToInvoice));
    }

    /// <summary>
    /// A blank reason leaves the correction prompt open and sends nothing.
    /// </summary>
    private async Task ConfirmCorrectionAsync(ConstructionPhaseCard? card)
    {
        if (card is null || string.IsNullOrWhiteSpace(card.CorrectionReasonInput)) return;
        await ApplyProgressAsync(card);
    }

    /// <summary>
    /// Only open rows change status; the reason is passed only by cancellation. Both phases and the
    /// task page are reloaded after the change.
    /// </summary>
    private async Task SetStatusAsync(ConstructionTaskRow? row, ConstructionTaskStatus status, string? reason = null)
    {
        if (row is not { IsOpen: true }) return;
        try
        {
            await _construction.SetTaskStatusAsync(row.Dto.Id, status, reason);
            await LoadPhasesAsync();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Changement d'état de la tâche {Task}", row.Title);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Needs CanForce and a non-blank reason, which is trimmed before sending. The prompt closes
    /// before the call, so after a failure it is already hidden while the typed reason stays on the
    /// row. Only the task page is reloaded.
    /// </summary>
    private async Task ConfirmForceAsync(ConstructionTaskRow? row)
    {
        if (row is not { CanForce: true }) return;
        if (string.IsNullOrWhiteSpace(row.ForceReasonInput))
        {
            DisplayError(LanguageLocalizer.Instance["ConstructionTaskForceNeedsReason"]);
            return;
        }
        try
        {
            row.IsForcing = false;
            await _construction.ForceStartAsync(row.Dto.Id, row.ForceReasonInput.Trim());
            await LoadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Démarrage forcé de la tâche {Task}", row.Title);
            DisplayError(ex.Message);
        }
    }

    /// <summary>
    /// Closes the prompt, then goes through SetStatusAsync, which also requires the row to be open
    /// before it sends the trimmed reason.
    /// </summary>
    private async Task ConfirmCancelAsync(ConstructionTaskRow? row)
    {
        if (row is not { CanCancel: true }) return;
        if (string.IsNullOrWhiteSpace(row.CancelReasonInput))
        {
            DisplayError(LanguageLocalizer.Instance["ConstructionTaskCancelNeedsReason"]);
            return;
        }
        row.IsCancelling = false;
        await SetStatusAsync(row, ConstructionTaskStatus.Cancelled, row.CancelReasonInput.Trim());
    }

    private Task NewTaskAsync() => OpenTaskEditorAsync(null, null);

    /// <summary>
    /// Editing passes the task's own phase; a new task from NewTaskAsync gets neither a task nor a
    /// phase.
    /// </summary>
    private Task EditTaskAsync(ConstructionTaskRow? row) =>
        row is { CanEdit: true } ? OpenTaskEditorAsync(row.Dto, row.Dto.PhaseId) : Task.CompletedTask;

    /// <summary>
    /// Prefills a purchase order with the task's carrier, supplier, title, id and an allocation to
    /// its phase. When the editor returns false nothing is refreshed; otherwise only this row's
    /// cost is read again.
    /// </summary>
    private async Task OrderTaskAsync(ConstructionTaskRow? row)
    {
        if (row is not { CanOrder: true }) return;
        try
        {
            if (!await ApplicationServiceProvider
                    .ResolveService<IPurchaseOrderUiHost>()
                    .OpenOrderEditorAsync(new PurchaseOrderPrefill(
                        row.Carrier!.Value, row.Dto.SupplierId!.Value, row.Dto.Title,
                        row.Dto.Id,
                        new AllocationRef("phase", row.Dto.PhaseId))))
                return;
            row.Cost = await _construction.GetTaskCostAsync(row.Dto.Id);
            row.RaiseCostChanged();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Commande depuis la tâche {TaskId}", row.Dto.Id);
            DisplayError(ex.Message);
        }
    }

    /// <summary>Garde de navigation : pas de seconde instance sur un clic qui rebondit.</summary>
    private async Task OpenTaskEditorAsync(ConstructionTaskDto? edit, Guid? phaseId)
    {
        // WaitAsync(0) returns false at once while another editor holds the slot.
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            // Uses the edited task's own carrier when it has one, otherwise the current selection,
            // which can be null for a new task with no site chosen.
            var carrier = edit is { Carrier: { } c } ? c : SelectedCarrier;
            // COUPLAGE-OK: fenêtre coulissante propre au module.
            var viewModel = (AddEditConstructionTaskViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditConstructionTaskViewModel), new ConstructionTaskEditorContext(carrier, phaseId, edit));
            // A null panel result skips the reloads; the finally block still releases the slot.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditConstructionTaskViewModel>(viewModel,
                    false, false, true, true) is null) return;
            await LoadPhasesAsync();
            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    private Task NewPhaseAsync() => OpenPhaseEditorAsync(null);

    /// <summary>
    /// Needs a selected carrier; unlike the editors it takes no navigation slot, and phases are
    /// reloaded only when the panel returns a result.
    /// </summary>
    private async Task EditWeightsAsync()
    {
        if (SelectedCarrier is not { } carrier) return;
        var viewModel = (PhaseWeightsViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(PhaseWeightsViewModel), new PhaseWeightsContext(carrier));
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<PhaseWeightsViewModel>(viewModel,
                false, false, true, true) is null) return;
        await LoadPhasesAsync();
    }

    private Task EditPhaseAsync(ConstructionPhaseCard? card) =>
        card is null ? Task.CompletedTask : OpenPhaseEditorAsync(card.Dto);

    private async Task OpenPhaseEditorAsync(ConstructionPhaseDto? edit)
    {
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            // Phases.Count + 1 is passed along with the carrier and edited phase, e.g. 3 existing
            // phases give 4.
            var context = new ConstructionPhaseEditorContext(SelectedCarrier, edit, Phases.Count + 1);
            var viewModel = (AddEditConstructionPhaseViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditConstructionPhaseViewModel), context);
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditConstructionPhaseViewModel>(viewModel,
                    false, false, true, true) is null) return;
            await LoadPhasesAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Uses the same filters, search and sort as the list but starts at row 0 with a cap of 100,000
    /// results, so the file holds every matching task up to that cap rather than just the current
    /// page; header and value order match column for column.
    /// </summary>
    private async Task ExportAsync()
    {
        try
        {
            var request = new PagedConstructionTaskRequestDto
            {
                Carrier = SelectedCarrier,
                AssigneeUserId = AssigneeFilter?.Value,
                Status = StatusFilter?.Value,
                Search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
                SkipCount = 0,
                MaxResultCount = 100_000,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending == true
            };
            var page = await _construction.GetPagedAsync(request);
            await CsvExporter.ExportAsync("taches-chantier", new List<string>
                {
                    "Titre", "Phase", "Assigne", "Debut", "Fin", "Priorite", "Etat", "MotifAnnulation"
                },
                page.Items.Select(t => new object?[]
                {
                    t.Title, t.PhaseName, t.AssigneeName, t.StartDate, t.EndDate, t.Priority, t.Status,
                    t.CancelReason
                }).ToList());
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Export des tâches de chantier");
            DisplayError(ex.Message);
        }
    }
}
