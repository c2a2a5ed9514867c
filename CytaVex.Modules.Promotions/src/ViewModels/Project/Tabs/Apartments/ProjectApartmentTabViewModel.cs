/*
 * Backs the apartments tab of one project: it loads the project's client apartments, narrows them
 * by bloc, floor, type and status, sorts them, and pages the result for the list, card and plan
 * views. LoadData stores the project id. Every command that reaches a service returns early until
 * that id is set. ApplyFilters is the one reload path: each create, merge, tariff or filter action
 * ends by calling it, and it rebuilds _filtered, the current page, the grouped view and the
 * stacking plan. A shared semaphore keeps the detail panel and the merge panel from opening at the
 * same time.
 */
using Avalonia.Svg.Skia;
using CytaVex.Apartments;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.ViewModels;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Clients.Dtos;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using CytaVex.Projects;
using CytaVex.Projects.Blocs;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Blocs.Floors;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using CytaVex.Apps.MVVM.Helpers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments
{
    public class ProjectApartmentTabViewModel : PagedListViewModelBase
    {
        private readonly IApartmentAppService _apartmentAppService;
        /// <summary>
        /// Binary gate shared by the detail and merge panels; callers use WaitAsync(0), so a second
        /// request while a panel is open is dropped rather than queued.
        /// </summary>
        private readonly SemaphoreSlim _navigationLock = new(1, 1);
        private readonly IStackingPlanService _stackingPlan;
        private readonly IBlocAppService _blocs;
        private readonly IFloorAppService _floors;
        /// <summary>
        /// Null until LoadDataCoreAsync runs; the structure, merge, tariff, print and filter
        /// actions all return early while it is null.
        /// </summary>
        private Guid? _projectId;
        /// <summary>
        /// Sorted, filtered lots across all pages. Slice pages it, BuildGroups and Export read all
        /// of it, and HasApartments counts it.
        /// </summary>
        private List<GetApartmentDto> _filtered = new();

        public ProjectApartmentTabViewModel(IApartmentAppService apartmentAppService, IBlocAppService blocs, IFloorAppService floors, IStackingPlanService stackingPlan)
        {
            _stackingPlan = stackingPlan;
            _apartmentAppService = apartmentAppService;
            PrintPlanCommand = ReactiveCommand.CreateFromTask(PrintPlanAsync);
            // IsListVisible, IsCardsVisible and IsPlanVisible are computed from ViewMode, so they
            // get no notification of their own and must be raised here each time the mode changes.
            this.WhenAnyValue(x => x.ViewMode)
                .Subscribe(_ =>
                {
                    this.RaisePropertyChanged(nameof(IsListVisible));
                    this.RaisePropertyChanged(nameof(IsCardsVisible));
                    this.RaisePropertyChanged(nameof(IsPlanVisible));
                });

            _blocs = blocs;
            _floors = floors;
            // Switching from the overview tab sets the status, then runs FilterCommand so the
            // list is filtered on it.
            OverviewTabViewModel.ApartmentTabChanged += async (sender, status) =>
            {
                SelectedStatus = status;
                await FilterCommand.Execute();
            };
            Columns = DeclareColumns();
            PrintApartmentCommand = ReactiveCommand.CreateFromTask<GetApartmentDto>(PrintApartment);
            ToggleStructureCommand = ReactiveCommand.Create(() => { IsAddingStructure = !IsAddingStructure; });
            AddBlocCommand = ReactiveCommand.CreateFromTask(AddBlocAsync);
            AddFloorCommand = ReactiveCommand.CreateFromTask(AddFloorAsync);
            MergeFromTabCommand = ReactiveCommand.CreateFromTask<GetApartmentDto>(OpenMergeAsync);
            // HasApartments reads _filtered, and Slice assigns _filtered before it replaces this
            // collection, so the raised value is already current.
            this.WhenAnyValue(x => x.FilteredApartmentsList)
                .Subscribe(_ => this.RaisePropertyChanged(nameof(HasApartments)));
        }

        // ---- Structure inline : ajouter un Bloc / un Étage depuis l'onglet ----

        [Reactive] public bool IsAddingStructure { get; set; }
        [Reactive] public string NewBlocName { get; set; } = string.Empty;
        [Reactive] public string NewFloorName { get; set; } = string.Empty;
        /// <summary>Bloc de rattachement du nouvel étage.</summary>
        [Reactive] public SelectItemDto? NewFloorBloc { get; set; }
        [Reactive] public string StructureMessage { get; set; } = string.Empty;
        /// <summary>
        /// Computed, so every place that sets StructureMessage raises this name by hand.
        /// </summary>
        public bool HasStructureMessage => !string.IsNullOrEmpty(StructureMessage);

        public ReactiveCommand<Unit, Unit> ToggleStructureCommand { get; }
        public ReactiveCommand<Unit, Unit> AddBlocCommand { get; }
        public ReactiveCommand<Unit, Unit> AddFloorCommand { get; }

        /// <summary>Ouvre la fusion depuis l'onglet appartements.</summary>
        public ReactiveCommand<GetApartmentDto, Unit> MergeFromTabCommand { get; }

        /// <summary>Blocs cibles pour le nouvel étage, dans l'ordre numérique.</summary>
        [Reactive] public ObservableCollection<SelectItemDto> BlocTargets { get; set; } = new();

        /// <summary>
        /// Reloads the blocs and turns them into select items ordered with NaturalOrder.Comparer.
        /// If the bloc picked for a new floor no longer appears (matched by Id), the choice is
        /// cleared so AddFloorAsync cannot send a stale BlocId.
        /// </summary>
        private async Task RefreshBlocTargetsAsync(Guid projectId)
        {
            var blocs = await _blocs.GetBlocsByProjectIdAsync(projectId);
            BlocTargets = new ObservableCollection<SelectItemDto>(
                blocs.Select(bloc => new SelectItemDto { Id = bloc.Id, Name = bloc.Name })
                     .OrderBy(item => item.Name, NaturalOrder.Comparer));
            if (NewFloorBloc is not null && BlocTargets.All(item => item.Id != NewFloorBloc.Id))
            {
                NewFloorBloc = null;
            }
        }

        /// <summary>
        /// Does nothing without a project or with a blank name. The name is trimmed and the bloc is
        /// created with an empty floor list.
        /// </summary>
        private async Task AddBlocAsync()
        {
            if (_projectId is not { } projectId || string.IsNullOrWhiteSpace(NewBlocName))
            {
                return;
            }
            try
            {
                await _blocs.CreateAsync(new CreateBlocDto
                {
                    Name = NewBlocName.Trim(),
                    ProjectId = projectId,
                    Floors = new List<CreateFloorDto>()
                });
                // On success the input and any earlier error are cleared. Then the lots are
                // reloaded and the bloc targets refreshed, so the new bloc can be picked for a
                // floor straight away.
                NewBlocName = string.Empty;
                StructureMessage = string.Empty;
                this.RaisePropertyChanged(nameof(HasStructureMessage));
                await ApplyFilters(projectId);
                await RefreshBlocTargetsAsync(projectId);
            }
            catch (Exception ex)
            {
                // A failed create shows the exception text in the tab instead of letting it escape
                // the command.
                StructureMessage = ex.Message;
                this.RaisePropertyChanged(nameof(HasStructureMessage));
            }
        }

        /// <summary>
        /// Needs a project, a non-blank name and a target bloc. Unlike AddBlocAsync it does not
        /// refresh BlocTargets, because adding a floor leaves the set of blocs unchanged.
        /// </summary>
        private async Task AddFloorAsync()
        {
            if (_projectId is not { } projectId
                || string.IsNullOrWhiteSpace(NewFloorName)
                || NewFloorBloc is null)
            {
                return;
            }
            try
            {
                await _floors.CreateAsync(new CreateFloorDto
                {
                    Name = NewFloorName.Trim(),
                    BlocId = NewFloorBloc.Id,
                    Apartments = new List<CreateApartmentDto>()
                });
                NewFloorName = string.Empty;
                StructureMessage = string.Empty;
                this.RaisePropertyChanged(nameof(HasStructureMessage));
                await ApplyFilters(projectId);
            }
            catch (Exception ex)
            {
                StructureMessage = ex.Message;
                this.RaisePropertyChanged(nameof(HasStructureMessage));
            }
        }

        /// <summary>
        /// Merging starts only from an Available lot. A null lot, a missing project or a busy
        /// navigation lock also make it a silent no-op.
        /// </summary>
        private async Task OpenMergeAsync(GetApartmentDto? apartment)
        {
            if (apartment is null || _projectId is not { } projectId)
            {
                return;
            }
            if (apartment.Status != Status.Available)
            {
                return;
            }
            if (!await _navigationLock.WaitAsync(0))
            {
                return;
            }
            try
            {
                // The apartment view model is built through the service provider with the lot and
                // project id. Its merge panel is opened before the sliding content is shown.
                var apartmentVm = (ApartmentViewModel)ApplicationServiceProvider.CreateInstance(
                    typeof(ApartmentViewModel), apartment, projectId);
                await apartmentVm.OpenMergePanelAsync();
                await SlidingContentService.Instance.OpenSlidingContentAsync<ApartmentViewModel>(apartmentVm);
                // After the awaited open call returns, the lots are reloaded so the list reflects
                // any merge.
                await ApplyFilters(projectId);
            }
            finally
            {
                _navigationLock.Release();
            }
        }

        /// <summary>
        /// Runs the load inside WhileLoadingAsync from the base class.
        /// </summary>
        public Task LoadData(Guid projectId)
        {
            return WhileLoadingAsync(() => LoadDataCoreAsync(projectId));
        }

        private async Task LoadDataCoreAsync(Guid projectId)
        {
            // The id is stored before the first await so that commands invoked during the load
            // already see a project.
            _projectId = projectId;
            await RefreshBlocTargetsAsync(projectId);
            // Selecting a lot opens its detail panel. The 100 ms throttle collapses quick
            // selection changes into one open, and ObserveOn brings the handler back to the UI
            // thread.
            this.WhenAnyValue(x => x.SelectedApartment)
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ =>
                {
                    // If another panel holds the lock, this selection is ignored.
                    if (!await _navigationLock.WaitAsync(0))
                    {
                        return;
                    }
                    try
                    {
                        var apartments = (ApartmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(ApartmentViewModel), SelectedApartment, projectId);
                        await SlidingContentService.Instance.OpenSlidingContentAsync<ApartmentViewModel>(apartments);
                        // Resetting the selection to null lets the same lot be picked again, since
                        // WhenAnyValue only fires on a change; WhereNotNull drops this null so it
                        // opens nothing.
                        SelectedApartment = null;
                        await ApplyFilters(projectId);
                    }
                    finally
                    {
                        _navigationLock.Release();
                    }
                });

            await ApplyFilters(projectId);
        }

        #region Filtres

        /// <summary>
        /// These lists stay null until the first ApplyFilters fills them through
        /// LoadFiltersSources.
        /// </summary>
        [Reactive] public ObservableCollection<Status> StatusFilter { get; set; }
        [Reactive] public ObservableCollection<SelectItemDto> TypeDD { get; set; }
        [Reactive] public ObservableCollection<SelectItemDto> FloorsFilter { get; set; }
        [Reactive] public ObservableCollection<SelectItemDto> BlocsFilter { get; set; }
        /// <summary>
        /// Unfiltered lots from the last load. The filter sources and BuildPlan read this list
        /// rather than _filtered.
        /// </summary>
        private IEnumerable<GetApartmentDto> ApartmentsList { get; set; }
        [Reactive] public ObservableCollection<GetApartmentDto> FilteredApartmentsList { get; set; }

        /// <summary>Vrai si des lots filtrés sont présents.</summary>
        public bool HasApartments => _filtered.Count > 0;

        /// <summary>
        /// Paging in the base class only re-slices the in-memory list; no service call is made per
        /// page.
        /// </summary>
        protected override Task LoadPageAsync()
        {
            Slice();
            return Task.CompletedTask;
        }

        /// <summary>Découpe la page courante dans <see cref="_filtered"/>.</summary>
        private void Slice()
        {
            // When a shrunk list leaves the current page past its end, paging falls back to page
            // 1. For example, with 25 lots and a skip count of 30, page 1 is shown instead of an
            // empty page.
            if (CurrentPage > 1 && PageSkipCount >= _filtered.Count)
            {
                CurrentPage = 1;
            }
            var slice = _filtered
                .Skip(PageSkipCount)
                .Take(PageSize)
                .ToList();
            FilteredApartmentsList = new ObservableCollection<GetApartmentDto>(slice);
            // Hands the base class the full filtered count and the size of this page for its page
            // totals.
            UpdatePagingTotals(_filtered.Count, slice.Count);
            // The groups and the plan are rebuilt on every slice, so they change together with the
            // list.
            BuildGroups();
            BuildPlan();
        }

        #endregion

        #region Modes d'affichage

        [Reactive] public GetApartmentDto? SelectedApartment { get; set; }
        [Reactive] public ListViewMode ViewMode { get; set; }
        public bool IsListVisible => ViewMode == ListViewMode.List;
        public bool IsCardsVisible => ViewMode == ListViewMode.Cards;
        public bool IsPlanVisible => ViewMode == ListViewMode.Plan;
        #endregion

        #region Plan d'étagement

        [Reactive] public ObservableCollection<PlanBlocHeader> PlanBlocs { get; set; } = new();
        [Reactive] public ObservableCollection<PlanRow> PlanRows { get; set; } = new();
        /// <summary>
        /// Computed, so BuildPlan raises it after replacing PlanRows.
        /// </summary>
        public bool HasPlan => PlanRows.Count > 0;

        public ReactiveCommand<Unit, Unit> PrintPlanCommand { get; }

        private void BuildPlan()
        {
            // The plan is built from every loaded lot of the project, so bloc and floor filters do
            // not reduce it. A null list gives an empty plan.
            var apartments = (ApartmentsList ?? Array.Empty<GetApartmentDto>()).ToList();
            // Missing bloc or floor names become "—", and missing lot or client names become empty
            // strings, before the lots go into StackingPlan.Build.
            var plan = StackingPlan.Build(_projectId ?? Guid.Empty, string.Empty,
                apartments.Select(a => new StackingPlan.Unit(
                    a.Id, a.Floor?.Bloc?.Name ?? "—", a.Floor?.Name ?? "—",
                    a.Name ?? string.Empty, a.Status, a.ClientName ?? string.Empty,
                    a.Size)).ToList());

            // Détails des lots rendus cliquables (le plan renvoie leurs identifiants).
            var byId = apartments.ToDictionary(a => a.Id);
            // Per-bloc headers copy the Available, Booked and Sold counts computed by
            // StackingPlan.
            PlanBlocs = new ObservableCollection<PlanBlocHeader>(plan.Blocs.Select(b => new PlanBlocHeader
            {
                Name = b.Name, Available = b.Available, Booked = b.Booked, Sold = b.Sold
            }));
            // Each plan unit id is looked up in byId to recover the full lot; ids not found there
            // are left out of the cell.
            PlanRows = new ObservableCollection<PlanRow>(plan.Rows.Select(r => new PlanRow
            {
                Floor = r.Floor,
                Cells = r.Cells.Select(c => new PlanCell
                {
                    Bloc = c.Bloc,
                    Units = c.Units.Where(u => byId.ContainsKey(u.Id))
                        .Select(u => new PlanUnit(byId[u.Id])).ToList()
                }).ToList()
            }));
            this.RaisePropertyChanged(nameof(HasPlan));
        }

        /// <summary>Imprime le plan d'étagement du projet courant.</summary>
        private async Task PrintPlanAsync()
        {
            if (_projectId is not { } projectId)
            {
                return;
            }
            try
            {
                // Errors from opening the print view are only logged, so the user sees no message
                // when it fails.
                await _stackingPlan.OpenPrintAsync(projectId);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "Impression du plan de l'immeuble {ProjectId}", projectId);
            }
        }
        #endregion

        #region Vue « Par blocs et étages »
        [Reactive] public ObservableCollection<Modules.Promotions.Models.UnitBlocGroup> GroupedApartments { get; set; } = new();

        /// <summary>
        /// Clicking a unit in the grouped or plan view only sets SelectedApartment, so it goes
        /// through the same throttled, locked panel opening as a list selection.
        /// </summary>
        public ReactiveCommand<GetApartmentDto, Unit> OpenUnitCommand => ReactiveCommand.Create<GetApartmentDto>(apartment => SelectedApartment = apartment);

        private void BuildGroups()
        {
            // Regroupe les lots filtrés par bloc puis par étage (ordre naturel).
            var blocGroups = _filtered
                .GroupBy(a => a.Floor?.Bloc?.Name ?? "—")
                .OrderBy(g => g.Key, NaturalOrder.Comparer)
                .Select(g => new Modules.Promotions.Models.UnitBlocGroup
                {
                    Name = g.Key,
                    TotalUnits = g.Count(),
                    Floors = g.GroupBy(a => a.Floor?.Name ?? "—")
                              .OrderBy(f => f.Key, NaturalOrder.Comparer)
                              .Select(f => new Modules.Promotions.Models.UnitFloorGroup
                              {
                                  Name = f.Key,
                                  Units = f.OrderBy(a => a.Name, NaturalOrder.Comparer).Cast<object>().ToList()
                              })
                              .ToList()
                })
                .ToList();

            GroupedApartments = new ObservableCollection<Modules.Promotions.Models.UnitBlocGroup>(blocGroups);
        }

        #endregion

        #region Propriétés de filtre

        [Reactive] public SelectItemDto? SelectedBloc { get; set; }
        [Reactive] public SelectItemDto? SelectedType { get; set; }
        [Reactive] public SelectItemDto? SelectedFloor { get; set; }
        [Reactive] public Status? SelectedStatus { get; set; } = Status.All;
        public ReactiveCommand<GetApartmentDto, Unit> PrintApartmentCommand { get; }

        #endregion

        #region Tarification par lot (clients)

        [Reactive] public bool IsTariffOpen { get; set; }
        [Reactive] public decimal? TariffPrice { get; set; }
        [Reactive] public SelectItemDto? TariffBloc { get; set; }
        [Reactive] public SelectItemDto? TariffFloor { get; set; }
        [Reactive] public SelectItemDto? TariffFacade { get; set; }
        [Reactive] public ObservableCollection<SelectItemDto> FacadesFilter { get; set; }
        [Reactive] public string TariffSummary { get; set; } = string.Empty;
        public bool HasTariffSummary => !string.IsNullOrEmpty(TariffSummary);

        /// <summary>
        /// Applies one price to the lots selected by optional bloc, floor and facade names, then
        /// reloads. A null price is sent as 0, and an empty or missing name is sent as null rather
        /// than an empty string.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ApplyTariffCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            if (_projectId is not { } projectId)
            {
                return;
            }
            try
            {
                var service = ApplicationServiceProvider.ResolveService<ITariffService>();
                var result = await service.ApplyPriceAsync(
                    projectId,
                    TariffPrice ?? 0m,
                    string.IsNullOrEmpty(TariffBloc?.Name) ? null : TariffBloc!.Name,
                    string.IsNullOrEmpty(TariffFloor?.Name) ? null : TariffFloor!.Name,
                    string.IsNullOrEmpty(TariffFacade?.Name) ? null : TariffFacade!.Name);
                var l = LanguageLocalizer.Instance;
                // The summary puts the service's applied and skipped counts in front of localized
                // labels, for example "12 <TariffApplied>, 3 <TariffSkipped>".
                TariffSummary = $"{result.Applied} {l["TariffApplied"]}, {result.SkippedNotAvailable} {l["TariffSkipped"]}";
                await ApplyFilters(projectId);
            }
            catch (Exception ex)
            {
                TariffSummary = ex.Message;
            }
            finally
            {
                // Raised in finally because both the success and the error path change
                // TariffSummary.
                this.RaisePropertyChanged(nameof(HasTariffSummary));
            }
        });
        #endregion

        #region Private methods

        /// <summary>
        /// Opens the lot's sheet through a service resolved per call; a null lot does nothing and
        /// failures are only logged.
        /// </summary>
        private async Task PrintApartment(GetApartmentDto? apartment)
        {
            if (apartment is null)
            {
                return;
            }
            try
            {
                var engine = ApplicationServiceProvider.CreatePerCallService<IApartmentFicheDocumentService>();
                await engine.OpenAsync(apartment.Id);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "Fiche du lot {ApartmentId}", apartment.Id);
            }
        }

        private async Task<IEnumerable<GetApartmentDto>> GetApartmentsList(Guid projectId)
        {
            return await _apartmentAppService.GetClientApartmentsByProjectIdAsync(projectId);
        }

        /// <summary>
        /// Each source is built only while still null, so these lists come from the first load and
        /// are not rebuilt when later loads add blocs, floors, facades or types.
        /// </summary>
        private void LoadFiltersSources()
        {
            BlocsFilter ??= CreateSelectItemDtos(ApartmentsList, s => s.Floor.Bloc.Name, "");
            FacadesFilter ??= CreateSelectItemDtos(ApartmentsList, s => s.ApartmentFacade?.Name ?? "", "");
            FloorsFilter ??= CreateSelectItemDtos(ApartmentsList, s => s.Floor.Name, "");
            StatusFilter ??= CreateStatusFilter();
            TypeDD ??= CreateSelectItemDtos(ApartmentsList, s => s.ApartmentType?.Name ?? "", "");
        }

        /// <summary>
        /// Keeps the first lot for each distinct selected name, so an item's Id is that lot's Id.
        /// For example, lots in blocs A, B, A give the items "", A, B, with the default item first.
        /// </summary>
        private ObservableCollection<SelectItemDto> CreateSelectItemDtos(IEnumerable<GetApartmentDto> source, Func<GetApartmentDto, string> selector, string defaultItemName)
        {
            var items = source
                .Select(s => new SelectItemDto { Id = s.Id, Name = selector(s) })
                .DistinctBy(s => s.Name);
            var collection = new ObservableCollection<SelectItemDto>(items);
            return InsertDefaultItem(collection, defaultItemName);
        }

        private ObservableCollection<SelectItemDto> InsertDefaultItem(ObservableCollection<SelectItemDto> collection, string defaultItemName)
        {
            // The default item gets a fresh Guid and the given name (empty in every call here);
            // ApplyFilter treats that empty name as no filter.
            collection.Insert(0, new SelectItemDto { Id = Guid.NewGuid(), Name = defaultItemName });
            return collection;
        }

        private ObservableCollection<Status> CreateStatusFilter()
        {
            // Lists every Status value in declaration order, including Status.All.
            return new ObservableCollection<Status>(Enum.GetValues(typeof(Status)).Cast<Status>());
        }

        private async Task ApplyFilters(Guid projectId)
        {
            // The first reload also sets CSV as the default export choice and loads its icon, so
            // the export selector is never blank.
            if (string.IsNullOrEmpty(SelectedExportName))
            {
                await ExportAs("CSV");
            }

            // Every filter change triggers a fresh service call; the filters are then applied in
            // memory to the returned list.
            ApartmentsList = await GetApartmentsList(projectId);
            LoadFiltersSources();

            var filteredApartmentsList = ApartmentsList;
            // Filters are chained lazily. Nothing is evaluated until the sort and ToList below
            // materialize the result.
            filteredApartmentsList = ApplyFilter(filteredApartmentsList, SelectedBloc, a => a.Floor.Bloc.Name == SelectedBloc?.Name);
            // The type filter compares the lot's type name with the name of the chosen item.
            filteredApartmentsList = ApplyFilter(filteredApartmentsList, SelectedType, a => SelectedType != null && a.ApartmentType?.Name == SelectedType.Name);
            filteredApartmentsList = ApplyFilter(filteredApartmentsList, SelectedFloor, a => a.Floor.Name == SelectedFloor?.Name);
            filteredApartmentsList = ApplyStatusFilter(filteredApartmentsList, SelectedStatus);

            // Sorted by bloc, then floor, then lot name, each with NaturalOrder.Comparer, so
            // paging and export share one stable order.
            _filtered = filteredApartmentsList
                .OrderBy(a => a.Floor?.Bloc?.Name, NaturalOrder.Comparer)
                .ThenBy(a => a.Floor?.Name, NaturalOrder.Comparer)
                .ThenBy(a => a.Name, NaturalOrder.Comparer)
                .ToList();
            // A new filter result always starts on page 1.
            CurrentPage = 1;
            Slice();
        }

        /// <summary>
        /// The condition is applied only when a choice with a non-empty name other than
        /// defaultSelection is present; a null choice or the empty default item returns the list
        /// unchanged.
        /// </summary>
        private IEnumerable<GetApartmentDto> ApplyFilter(IEnumerable<GetApartmentDto> apartments, SelectItemDto selectedFilter, Func<GetApartmentDto, bool> filterCondition, string defaultSelection = "")
        {
            if (!string.IsNullOrEmpty(selectedFilter?.Name) && selectedFilter.Name != defaultSelection)
            {
                apartments = apartments.Where(filterCondition);
            }
            return apartments;
        }
        /// <summary>
        /// Status.All leaves the list as is; any other status keeps only lots with an equal status.
        /// </summary>
        private static IEnumerable<GetApartmentDto> ApplyStatusFilter(IEnumerable<GetApartmentDto> apartments, Status? selectedStatus, string defaultSelection = "")
        {
            if (selectedStatus != Status.All)
            {
                apartments = apartments.Where(a => a.Status == selectedStatus);
            }
            return apartments;
        }
        #endregion

        #region Export As

        [Reactive] public SvgImage? SelectedExportIcon { get; set; }
        /// <summary>
        /// Empty until ExportAs runs; ApplyFilters checks this to set the default.
        /// </summary>
        [Reactive] public string SelectedExportName { get; set; }
        [Reactive] public bool IsExportPopupToggle { get; set; }
        public ReactiveCommand<Unit, Unit> ExportCommand => ReactiveCommand.CreateFromTask(Export);

        private async Task Export()
        {
            // Eleven headers, matched one to one by the eleven values of each row below.
            var headers = new[] { "Bloc", "Étage", "Appartement", "Type", "Surface", "Contact", "Statut", "Prix au m²", "Prix total", "Total paiements", "Reste" };
            // Rows come from _filtered, so the export holds every filtered lot in display order,
            // not only the visible page.
            IReadOnlyList<IReadOnlyList<object?>> rows = _filtered.Select(a => (IReadOnlyList<object?>)
                new object?[] { a.Floor?.Bloc?.Name, a.Floor?.Name, a.Name, a.ApartmentType?.Name, a.Size, a.ClientName, a.Status, a.Price, a.TotalPrice, a.TotalPaymentAmount, a.RestOfPayments }).ToList();
            // The file name carries the local date, for example appartements-20240131.csv.
            await CsvExporter.ExportAsync($"appartements-{DateTime.Now:yyyyMMdd}.csv", headers, rows);
        }

        public ReactiveCommand<string, Unit> ExportAsCommand => ReactiveCommand.CreateFromTask<string>(ExportAs);

        /// <summary>
        /// Stores the chosen format and loads its icon from the app assets. Any value other than
        /// CSV or PDF leaves the icon null. The popup is closed afterwards.
        /// </summary>
        private async Task ExportAs(string asType)
        {
            SelectedExportName = asType;
            var iconUri = asType switch
            {
                "CSV" => "avares://CytaVex.Apps.MVVM/Assets/csv_icon.svg",
                "PDF" => "avares://CytaVex.Apps.MVVM/Assets/pdf_icon.svg",
                _ => null
            };
            var source = iconUri is null
                ? null
                : SvgSource.LoadFromStream(Avalonia.Platform.AssetLoader.Open(new Uri(iconUri)));
            SelectedExportIcon = source is null ? null : new SvgImage { Source = source };
            IsExportPopupToggle = false;
        }

        #endregion

        #region Filtrage
        /// <summary>
        /// Number of filters currently set, shown next to the filter control.
        /// </summary>
        [Reactive] public int ActiveCount { get; private set; }

        /// <summary>1 si le choix de filtre est réellement choisi (non vide).</summary>
        private static int Pose(SelectItemDto? choix) => string.IsNullOrEmpty(choix?.Name) ? 0 : 1;

        /// <summary>
        /// Counts the active filters before any project check, so the badge updates even with
        /// nothing loaded. For example, a chosen bloc, the default floor, a chosen type and
        /// Status.Available give 3.
        /// </summary>
        public ReactiveCommand<Unit, Unit> FilterCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            ActiveCount = Pose(SelectedBloc) + Pose(SelectedFloor) + Pose(SelectedType)
                          + (SelectedStatus is { } s && s != Status.All ? 1 : 0);

            if (_projectId is null)
            {
                return;
            }
            await ApplyFilters(_projectId.Value);
        });

        /// <summary>
        /// Selects index 0 of each source: the empty default item for bloc, floor and type, and the
        /// first declared Status value for status. Then it reloads.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ResetFilterCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            ActiveCount = 0;
            if (_projectId is null)
            {
                return;
            }
            SelectedBloc = BlocsFilter[0];
            SelectedFloor = FloorsFilter[0];
            SelectedStatus = StatusFilter[0];
            SelectedType = TypeDD[0];
            await ApplyFilters(_projectId.Value);
        });
        #endregion
        #region Columns
        /// <summary>
        /// Declares the fourteen list columns under the "ProjectApartments" key; only the Apartment
        /// entry has its second flag set to true.
        /// </summary>
        private static ListColumnSet DeclareColumns()
        {
            return new ListColumnSet("ProjectApartments",
                new ColumnOption("Block", "Block", true, false, true),
                new ColumnOption("Floor", "Floor", true, false, true),
                new ColumnOption("Apartment", "Appartment", true, true, true),
                new ColumnOption("Type", "Type", true, false, true),
                new ColumnOption("Size", "Size", true, false, true),
                new ColumnOption("ClientName", "Name", true, false, true),
                new ColumnOption("Status", "Status", true, false, true),
                new ColumnOption("PriceByM", "PriceByM", true, false, true),
                new ColumnOption("Price", "Price", true, false, true),
                 new ColumnOption("TotalPayment", "TotalPayment", true, false, true),
                new ColumnOption("RestOfPayments", "RestOfPayments", true, false, true),
                new ColumnOption("TotalPaymentByCash", "TotalPaymentByCash", true, false, true),
                new ColumnOption("TotalPaymentByBank", "TotalPaymentByBank", true, false, true),
                new ColumnOption("TotalPaymentByCredit", "TotalPaymentByCredit", true, false, true)
             );
        }
        #endregion
    }
}
