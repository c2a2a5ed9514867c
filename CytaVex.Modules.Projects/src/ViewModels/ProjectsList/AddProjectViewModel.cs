/*
 * Drives a four-step wizard that creates a project or edits an existing one, holding the edited
 * data in ProjectLocal and moving between steps with the Save and Cancel commands. The constructor
 * wires reactive subscriptions that copy values across blocs, floors and same-named apartments
 * while IsAutoFillEnabled is on, and ask for confirmation when that toggle changes. The type,
 * facade and mode lists are loaded in the background. On the last step, or on draft, missing
 * apartment data is filled from first-floor templates. Removed items and old apartment modes are
 * then deleted, the project is created or updated, and the returned apartments' modes are saved.
 */
namespace cytaVex.Modules.Projects.ViewModels.ProjectsList;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using apps.MVVM.Controls.ViewModels;
using apps.MVVM.Services.Application;
using apps.MVVM.Services.Data;
using apps.MVVM.ViewModels;
using apps.MVVM.ViewModels.Interfaces;
using cytaVex.Projects.Blocs.Dtos;
using cytaVex.Enums;
using cytaVex.Projects;
using cytaVex.Projects.Blocs.CommonDtos;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Projects.Blocs.Floors.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using cytaVex.Projects.Dtos;
using cytaVex.Projects.Premises.Dtos;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Modules.Projects.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

/// <summary>
/// LoadedEvent and IsLoaded report the background load, which starts in the constructor.
/// </summary>
public class AddProjectViewModel : ViewModelBase, ILazyLoaderViewModel
{
    /// <summary>
    /// Used for creating projects in both save paths and for updating drafts; the final update goes
    /// through ApplicationServiceProvider instead.
    /// </summary>
    private readonly IProjectAppService projectAppService;
    /// <summary>
    /// Null when adding a project; the save and draft switches take the edit branch only when it is
    /// set.
    /// </summary>
    private readonly ProjectLocal existingProject;
    /// <summary>
    /// Replaced with a fresh DTO on every create, so nothing carries over between attempts.
    /// </summary>
    private CreateProjectDto? newProject;

    /// <summary>
    /// Passing a project opens the wizard in edit mode on that same instance; passing none starts
    /// an empty ProjectLocal.
    /// </summary>
    public AddProjectViewModel(ProjectLocal? existingProject = null)
    {
        // Set before the toggle subscription below, so that subscription's first value is true and
        // is then skipped.
        IsAutoFillEnabled = true;
        CurrentLayout = LayoutType.Layout1;
        SaveButton = "Next";
        if (existingProject != null)
        {
            Title = "EditProject";
            SubTitle = "EditYourProject";
        }
        else
        {
            Title = "AddProject";
            SubTitle = "CreateNewProject";
        }

        // Resolved from the IoC container once per view model.
        projectAppService = IocManager.Instance.Resolve<IProjectAppService>();

        this.existingProject = existingProject!;
        // A new project gets the observable of the auto-fill toggle, so it can see the toggle's
        // later changes.
        ProjectLocal = this.existingProject ?? new ProjectLocal(this.WhenAnyValue(x => x.IsAutoFillEnabled));
        SaveButtonCommand = ReactiveCommand.Create(SaveProject);
        DraftButtonCommand = ReactiveCommand.Create(DraftProject);
        CancelButtonCommand = ReactiveCommand.Create(CancelButton);
        // Lists every ProjectStatus value for the status picker; the first one is the default
        // selection.
        ProjectStatusList = Enum.GetValues<ProjectStatus>();
        // The subscription below runs with this value as soon as it subscribes, so
        // ProjectLocal.CurrentProjectStatus is set to the first status in edit mode too.
        SelectedProjectStatus = ProjectStatusList.First();
        IsDropDownOpen = false;

        // IsFreezeView follows IsOpenConfirmView only after 150 ms with no further change, and is
        // set on the UI thread, so quick open-close sequences settle on the last value.
        this.WhenAnyValue(x => x.IsOpenConfirmView)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => IsFreezeView = IsOpenConfirmView);

        // Skip(1) drops the value WhenAnyValue emits on subscribe, so no dialog appears at
        // construction; every later flip of the toggle asks for confirmation.
        this.WhenAnyValue(x => x.IsAutoFillEnabled)
            .Skip(1)
            .Subscribe(_ =>
            {
                // The cancel callback flips the toggle back itself; this flag swallows the change
                // that flip causes, so the dialog does not reopen for it.
                if (_isJustCancelledAutoFillConfirmation)
                {
                    _isJustCancelledAutoFillConfirmation = false; // Reset the flag and don't show modal
                    return;
                }

                ShowConfirmAutoFillStatusChange();
            });

        // On a new apartment selection, the type and facade pickers are matched to the apartment
        // by name, falling back to the first list entry, and its modes are ticked. When auto-fill
        // is on, the subscriptions below then write the same type and facade back to same-named
        // apartments.
        this.WhenAnyValue(x => x.SelectedApartment)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                SelectedApartmentType = SelectedApartment.ApartmentType != null ? ApartmentTypes.FirstOrDefault(s => s.Name == SelectedApartment.ApartmentType.Name) : ApartmentTypes.FirstOrDefault();
                SelectedApartmentFacades = SelectedApartment.ApartmentFacade != null ? ApartmentFacades.FirstOrDefault(s => s.Name == SelectedApartment.ApartmentFacade.Name) : ApartmentFacades.FirstOrDefault();
                SelectedModes();
            });

        // With auto-fill on, picking a type applies it to every apartment named like
        // SelectedApartment.
        this.WhenAnyValue(x => x.SelectedApartmentType)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (!IsAutoFillEnabled)
                    return;
                SetApartmentFaCadeAndApartmentType(SelectedApartmentType.Id, SelectedApartmentType.Name, ProjectConstants.SelectedType);
            });

        // Same as the type picker above, for facades.
        this.WhenAnyValue(x => x.SelectedApartmentFacades)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (!IsAutoFillEnabled)
                    return;
                SetApartmentFaCadeAndApartmentType(SelectedApartmentFacades.Id, SelectedApartmentFacades.Name, ProjectConstants.SelectedAppartmentFacade);
            });

        // Switch follows only the currently selected bloc, watching the floors it holds when it
        // becomes selected. A change to any of their apartment counts goes to
        // ApartmentValueChangeEvent.
        this.WhenAnyValue(x => x.ProjectLocal.SelectedBloc).WhereNotNull().Select(selectedBloc => Observable.Merge(selectedBloc.Floors.Select(floor => floor.WhenAnyValue(f => f.NumberOfApartment) as IObservable<double?>))).Switch()
            .WhereNotNull()
            .Subscribe(ApartmentValueChangeEvent);

        // A change to the selected bloc's floor count is copied to all blocs by
        // FloorValueChangeEvent.
        this.WhenAnyValue(x => x.ProjectLocal.SelectedBloc.FloorsCount).WhereNotNull().Subscribe(FloorValueChangeEvent);

        this.WhenAnyValue(x => x.ProjectDate).WhereNotNull()
            .Subscribe(_ =>
                 {
                     // The placeholder shows the date in the dd MMMM yyyy pattern of the current
                     // culture.
                     ProjectDatePlaceholder = ProjectDate.Value.ToString("dd MMMM yyyy");

                     // The default DateOnly formats with year 0001, so in that case the
                     // placeholder shows today's date instead.
                     if (ProjectDatePlaceholder.Contains("0001"))
                         ProjectDatePlaceholder = DateOnly.FromDateTime(DateTime.Now).ToString("dd MMMM yyyy");

                     // Stored as midnight of the chosen day.
                     ProjectLocal.ProjectDate = ProjectDate.Value.ToDateTime(TimeOnly.MinValue);
                 });

        this.WhenAnyValue(x => x.SelectedProjectStatus)
            .Subscribe(selected => { ProjectLocal.CurrentProjectStatus = selected; });

        // Loading starts in the constructor without being awaited. Any failure goes to
        // ReactiveUI's exception handler.
        InitializeAsync().ContinueWith(t =>
        {
            // Flatten unwraps nested AggregateExceptions into one list before reporting.
            if (t.Exception is { })
            {
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
            }
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// If LoadData throws, Loaded(true) is never reached and IsLoaded stays false.
    /// </summary>
    public async Task InitializeAsync()
    {
        Loaded(false);
        await LoadData();
        Loaded(true);
    }

    [Reactive]
    public bool IsLoaded { get; set; }

    public event EventHandler<bool> LoadedEvent;

    /// <summary>
    /// Each InitializeAsync call raises LoadedEvent twice, first with false and then with true.
    /// </summary>
    private void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    #region Properties

    /// <summary>
    /// Follows IsOpenConfirmView with a 150 ms delay and is set by the throttled subscription in
    /// the constructor.
    /// </summary>
    [Reactive]
    public bool IsFreezeView { get; set; }

    [Reactive]
    public string Title { get; set; }

    /// <summary>
    /// Apartments are matched by Name everywhere in this class, so one selection stands for every
    /// apartment with that name across blocs and floors.
    /// </summary>
    [Reactive]
    public ApartmentLocal SelectedApartment { get; set; }

    [Reactive]
    public bool IsDropDownOpen { get; set; }

    [Reactive]
    public string SaveButton { get; set; }

    [Reactive]
    public string SubTitle { get; set; }

    [Reactive]
    public string BackButtonText { get; set; }

    [Reactive]
    public ProjectLocal ProjectLocal { get; set; }

    [Reactive]
    public GetApartmentTypeDto SelectedApartmentType { get; set; }

    [Reactive]
    public GetApartmentFacadeDto SelectedApartmentFacades { get; set; }

    [Reactive]
    public GetModeDto SelectedMode { get; set; }

    [Reactive]
    public ObservableCollection<GetApartmentTypeDto> ApartmentTypes { get; set; }

    [Reactive]
    public ObservableCollection<GetApartmentFacadeDto> ApartmentFacades { get; set; }

    /// <summary>
    /// Each mode raises PropertyChanged into ModePropertyChanged, so ticking one edits the selected
    /// apartment's modes.
    /// </summary>
    [Reactive]
    public ObservableCollection<GetModeDto> Mode { get; set; }

    [Reactive]
    public LayoutType CurrentLayout { get; set; }

    /// <summary>
    /// Set by the ProjectDate subscription and never written directly by the view.
    /// </summary>
    [Reactive]
    public string ProjectDatePlaceholder { get; set; }

    [Reactive]
    public DateOnly? ProjectDate { get; set; }

    [Reactive]
    public IEnumerable<ProjectStatus> ProjectStatusList { get; set; }

    [Reactive]
    public ProjectStatus SelectedProjectStatus { get; set; }

    [Reactive]
    public bool IsAutoFillEnabled { get; set; }


    #endregion

    #region Commands

    /// <summary>
    /// Set true to show the confirm slider, and set false by either of its callbacks.
    /// </summary>
    [Reactive]
    public bool IsOpenConfirmView { get; set; }

    /// <summary>
    /// Rebuilt each time the auto-fill toggle changes, with callbacks bound to the new toggle
    /// state.
    /// </summary>
    [Reactive]
    public ConfirmSliderViewModel ConfirmSliderVm { get; set; }

    public ReactiveCommand<Unit, Unit> SaveButtonCommand { get; }

    public ReactiveCommand<Unit, Unit> DraftButtonCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelButtonCommand { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Each list is fetched only while still null, so a second call reuses what is loaded and only
    /// redoes the selection steps at the end.
    /// </summary>
    private async Task LoadData()
    {
        #region Apartment Types

        if (ApartmentTypes == null)
        {
            var appartmentTypes = await ApplicationServiceProvider.ApartmentTypeAppService.GetAllTypesFromDB();
            ApartmentTypes = new ObservableCollection<GetApartmentTypeDto>(appartmentTypes);
            // The fetched types and facades are also stored in ApplicationLocalDataProvider.
            ApplicationLocalDataProvider.ApartmentTypes = appartmentTypes;
        }

        #endregion

        #region Appartment facades

        if (ApartmentFacades == null)
        {
            var appartmentTypes = await ApplicationServiceProvider.ApartmentFacadeAppService.GetAllFacadesFromDB();
            ApartmentFacades = new ObservableCollection<GetApartmentFacadeDto>(appartmentTypes);
            ApplicationLocalDataProvider.ApartmentFacades = appartmentTypes;
        }

        #endregion

        #region Mode

        if (Mode == null)
        {
            var appartmentModes = await ApplicationServiceProvider.ModeAppService.GetAllModesFromDB();
            Mode = new ObservableCollection<GetModeDto>(appartmentModes);
            foreach (var mode in Mode)
            {
                // The handler is attached only here, for modes fetched in this call.
                mode.PropertyChanged += ModePropertyChanged;
            }
        }

        #endregion

        #region Bloc Data

        // Runs before the type and facade pickers get their defaults; with no apartment selected
        // it only clears every tick.
        SelectedModes();
        // When auto-fill is on, these two assignments trigger the constructor's type and facade
        // subscriptions.
        SelectedApartmentType = ApartmentTypes.FirstOrDefault();
        SelectedApartmentFacades = ApartmentFacades.FirstOrDefault();

        #endregion
    }


    /// <summary>
    /// Copies one floor's new apartment count to every floor of every bloc whose FloorsCount is
    /// set, truncating the value: 3.7 becomes 3.
    /// </summary>
    private void ApartmentValueChangeEvent(double? newValue)
    {
        if (!IsAutoFillEnabled)
            return;

        if (!newValue.HasValue) return;
        foreach (var bloc in ProjectLocal.Blocs)
        {
            if (bloc.FloorsCount == null) continue;
            foreach (var floor in bloc.Floors)
            {
                floor.NumberOfApartment = (int)newValue.Value;
            }
        }
    }

    /// <summary>
    /// Copies the selected bloc's floor count to every bloc in the project, truncating the value as
    /// above.
    /// </summary>
    private void FloorValueChangeEvent(double? newValue)
    {
        if (!IsAutoFillEnabled)
            return;

        if (!newValue.HasValue) return;
        foreach (var bloc in ProjectLocal.Blocs)
        {
            bloc.FloorsCount = (int)newValue.Value;
        }
    }

    /// <summary>
    /// Advances one wizard step per press; only Layout4 saves anything.
    /// </summary>
    private async void SaveProject()
    {
        GetProjectDto getProjectDto = new();
        switch (CurrentLayout)
        {
            // A blank name keeps the wizard on this step without any message.
            case LayoutType.Layout1:
                if (!string.IsNullOrWhiteSpace(ProjectLocal.Name))
                {
                    // Auto-Populate Apartment Data Before Navigating
                    ProjectLocal.PopulateApartmentsPriceByM2();

                    // Navigate to Layout2
                    CurrentLayout = LayoutType.Layout2;
                    SaveButton = "Next";
                }

                break;

            case LayoutType.Layout2:
                CurrentLayout = LayoutType.Layout3;
                SaveButton = "Next";
                break;

            // Moving to the last step relabels the button to Save.
            case LayoutType.Layout3:
                if (ProjectLocal.BlocsCount >= 0)
                {
                    CurrentLayout = LayoutType.Layout4;
                    SaveButton = "Save";
                }

                break;

            // The busy flag goes on and the button is disabled until the finally block resets
            // both.
            case LayoutType.Layout4:
                IsBusyButton = false;
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
                // Marks the project as final, not a draft, before it is mapped.
                ProjectLocal.IsDraft = false;
                // Fills missing apartment data before mapping, so the DTO carries the filled
                // values.
                CreateOrSetApartmentData();
                try
                {
                    // `case { }` matches any non-null existingProject and picks the update branch;
                    // null falls through to create.
                    switch (existingProject)
                    {
                        case { }:
                            var project = new EditProjectDto();
                            // Mapping runs before RemoveAllRanges, which reads the removal lists
                            // and apartments from ProjectLocal, not from the DTO.
                            ObjectMapper.Map(ProjectLocal, project);
                            await RemoveAllRanges();
                            // Apartment modes are saved from the server's returned project, not
                            // from ProjectLocal, so they use the ids the server assigned.
                            getProjectDto = await ApplicationServiceProvider.ProjectAppService.UpdateAsync(project);
                            if (getProjectDto != null)
                            {
                                // Modes, the list refresh and closing the panel run only when the
                                // server returned a project.
                                await SaveApartmentModes(getProjectDto);
                                ServiceNotifications.Instance.RaiseProjectsListUpdate();
                                SlidingContentService.Instance.CloseSlidingContent(this);
                            }

                            break;
                        // New projects get their statistics computed before mapping; the update
                        // branch above does not recompute them.
                        default:
                            newProject = new CreateProjectDto();
                            CalculateStatistics(ProjectLocal);
                            ObjectMapper.Map(ProjectLocal, newProject);
                            getProjectDto = await projectAppService.CreateAsync(newProject);
                            if (getProjectDto != null)
                            {
                                await SaveApartmentModes(getProjectDto);
                                ServiceNotifications.Instance.RaiseProjectsListUpdate();
                                SlidingContentService.Instance.CloseSlidingContent(this);
                            }

                            break;
                    }
                }
                finally
                {
                    // Runs whether the server returned a project, returned none or threw.
                    ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                    // The audit entry and the busy-state reset run whether the server returned a
                    // project, returned none or threw.
                    ApplicationServiceProvider.UserAppService.SaveAuditLogs("Create Project", "Project.Project.Service");
                    IsBusyButton = true;
                }
                ;

                break;
            // Any step outside the four known ones resets to the first step.
            default:
                CurrentLayout = LayoutType.Layout1;
                break;
        }
    }

    /// <summary>
    /// Counts apartments, floors, blocs, parkings and premises, sums apartment Amount into
    /// TotalPrice and Size into TotalSize, and counts Available apartments. Payment, progress,
    /// reserved and sold figures start at zero.
    /// </summary>
    private static void CalculateStatistics(ProjectLocal projectLocal)
    {
        // Calculate statistics

        projectLocal.ProjectStats = new ProjectStatsModel
        {
            ApartmentCount = projectLocal.Blocs.SelectMany(b => b.Floors).SelectMany(f => f.Apartments).Count(),
            ParkingCount = projectLocal.Parkings.Count,
            PremiseCount = projectLocal.Premises.Count,
            BlocCount = projectLocal.Blocs.Count,
            FloorCount = projectLocal.Blocs.SelectMany(b => b.Floors).Count(),
            PrograssBar = 0,
            TotalPayment = 0,
            TotalPrice = (decimal)projectLocal.Blocs.SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Sum(x => x.Amount),
            TotalSize = (double)projectLocal.Blocs.SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Sum(x => x.Size),
            AvailableApartmentCount = projectLocal.Blocs.SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Count(x => x.Status == Status.Available),
            PaymentByClient = 0,
            PaymentBySupplier = 0,
            ReserveApartmentCount = 0,
            SoldApartmentCount = 0
        };
    }

    /// <summary>
    /// Sends one CreateOrUpdateAsync call per apartment, one at a time. An apartment with null or
    /// no modes still gets a call, with an empty list.
    /// </summary>
    private static async Task SaveApartmentModes(GetProjectDto proj)
    {
        foreach (var bloc in proj.Blocs)
        {
            foreach (var floor in bloc.Floors)
            {
                foreach (var apartment in floor.Apartments)
                {
                    var apartmentModes = new List<CreateApartmentModeDto>();
                    if (apartment.ApartmentModes != null)
                        foreach (var appMode in apartment.ApartmentModes)
                        {
                            apartmentModes.Add(new()
                            {
                                ModeId = appMode.ModeId,
                                AppartmentId = apartment.Id
                            });
                        }

                    await ApplicationServiceProvider.ApartmentModeAppService.CreateOrUpdateAsync(apartmentModes);
                }
            }
        }
    }

    /// <summary>
    /// Saves the project as a draft from any step. Unlike the final save, the create branch here
    /// neither computes statistics nor saves apartment modes, and neither branch raises the
    /// projects-list update.
    /// </summary>
    private async void DraftProject()
    {
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        // The draft flag is set before apartment data is filled and mapped, so the DTO carries it.
        ProjectLocal.IsDraft = true;
        CreateOrSetApartmentData();
        try
        {
            // Uses the same update order as SaveProject: map, delete removed items, update, then
            // save modes from the result.
            switch (existingProject)
            {
                case { }:
                    {
                        var project = new EditProjectDto();
                        ObjectMapper.Map(ProjectLocal, project);
                        await RemoveAllRanges();
                        var result = await projectAppService.UpdateAsync(project);
                        if (result != null)
                        {
                            await SaveApartmentModes(result);
                            SlidingContentService.Instance.CloseSlidingContent(this);
                        }

                        break;
                    }
                // A new draft is created without RemoveAllRanges, since nothing exists on the
                // server to delete yet.
                default:
                    newProject = new CreateProjectDto();
                    ObjectMapper.Map(ProjectLocal, newProject);
                    var result1 = await projectAppService.CreateAsync(newProject);
                    if (result1 != null)
                    {
                        SlidingContentService.Instance.CloseSlidingContent(this);
                    }

                    break;
            }
        }
        finally
        {
            // Audit entry and busy reset run on every outcome, including a thrown exception.
            ApplicationServiceProvider.UserAppService.SaveAuditLogs("Draft Project", "Project.Project.Service");
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    /// <summary>
    /// Deletes on the server what the user removed in the wizard. It then asks for every current
    /// apartment's existing modes to be removed, so SaveApartmentModes can write the new set
    /// afterwards.
    /// </summary>
    private async Task RemoveAllRanges()
    {
        #region Collect data

        // Only saved items (non-empty Id) are deleted. Premises, parkings and apartments also need
        // an empty ClientId, so items linked to a client are kept.
        var allPremises = ProjectLocal.PremisesToRemove.Where(prem => prem.Id != Guid.Empty && prem.ClientId == Guid.Empty).ToList();
        var allParkings = ProjectLocal.ParkingsToRemove.Where(prem => prem.Id != Guid.Empty && prem.ClientId == Guid.Empty).ToList();
        // Removed blocs and floors need only a non-empty Id; no ClientId filter applies.
        var allBlocs = ProjectLocal.BlocsToRemove.Where(blc => blc.Id != Guid.Empty).ToList();
        // Floors and apartments are gathered only from blocs and floors still in the project, not
        // from inside removed blocs.
        var allFloors = new List<FloorLocal>();
        var allApartments = new List<ApartmentLocal>();
        foreach (var bloc in ProjectLocal.Blocs)
        {
            allFloors.AddRange(bloc.FloorsToRemove.Where(flr => flr.Id != Guid.Empty));
            foreach (var floor in bloc.Floors)
            {
                allApartments.AddRange(floor.ApartmentsToRemove.Where(apt => apt.Id != Guid.Empty && apt.ClientId == Guid.Empty));
            }
        }

        #endregion

        #region Save Removed Items

        // Each removal call is made only for a non-empty list.
        if (allPremises.Count > 0)
            ApplicationServiceProvider.PremiseAppService.RemoveRange(ObjectMapper.Map<List<EditPremiseDto>>(allPremises));
        if (allBlocs.Count > 0)
            ApplicationServiceProvider.BlocAppService.RemoveRange(ObjectMapper.Map<List<EditBlocDto>>(allBlocs));
        if (allParkings.Count > 0)
            ApplicationServiceProvider.ParkingAppService.RemoveRange(ObjectMapper.Map<List<EditParkingDto>>(allParkings));
        if (allFloors.Count > 0)
            ApplicationServiceProvider.FloorAppService.RemoveRange(ObjectMapper.Map<List<EditFloorDto>>(allFloors));
        if (allApartments.Count > 0)
            ApplicationServiceProvider.ApartmentAppService.RemoveRange(ObjectMapper.Map<List<EditApartmentDto>>(allApartments));

        #endregion

        #region Save Apartment Modes

        foreach (var bloc in ProjectLocal.Blocs)
        {
            foreach (var floor in bloc.Floors)
            {
                foreach (var apartment in floor.Apartments)
                {
                    // Called for every apartment still in the project, whether it has modes or
                    // not.
                    ApplicationServiceProvider.ApartmentModeAppService.RemoveExistingAppartmentMode(apartment.Id);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Looks only on the first floor of the first bloc, by exact name. It throws if the project has
    /// no blocs or that bloc has no floors, and returns null when no apartment there has the name.
    /// </summary>
    private ApartmentLocal GetApartmentSettingsByName(string appartmentName)
    {
        return ProjectLocal.Blocs.First().Floors.First().Apartments.FirstOrDefault(s => s.Name == appartmentName);
    }

    /// <summary>
    /// Skips filling when the type or facade list has not loaded yet or there is no project;
    /// exceptions are written to the console and the save goes on.
    /// </summary>
    private void CreateOrSetApartmentData()
    {
        try
        {
            if (ApartmentFacades == null || ApartmentTypes == null || ProjectLocal == null)
                return;

            SetValueForOtherFloor();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Resets the mode ticks to match SelectedApartment: all ticks are cleared, then modes are
    /// ticked for every same-named apartment in the project.
    /// </summary>
    private void SelectedModes()
    {
        // While this flag is set, ModePropertyChanged does not remove modes, so clearing the ticks
        // leaves the apartments' stored modes intact.
        _isShowingModes = true;
        foreach (var mode in Mode)
        {
            mode.IsSelected = false;
        }
        _isShowingModes = false;

        foreach (var bloc in ProjectLocal.Blocs)
        {
            foreach (var floor in bloc.Floors)
            {
                foreach (var apartment in floor.Apartments)
                {
                    // Matching is by name, so modes from several same-named apartments add up in
                    // the ticks.
                    if (SelectedApartment == null || SelectedApartment.Name != apartment.Name) continue;
                    if (apartment.ApartmentModes == null) continue;
                    foreach (var item in apartment.ApartmentModes)
                    {
                        // A mode id that is no longer in the loaded Mode list is skipped.
                        var mode = Mode.Where(s => s.Id == item.ModeId).FirstOrDefault();
                        if (mode != null) mode.IsSelected = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Steps the wizard back one layout; on the first layout it closes the panel. An audit entry is
    /// written on every press, including step-backs.
    /// </summary>
    private void CancelButton()
    {
        switch (CurrentLayout)
        {
            // Closing uses the generic overload with null, not this instance.
            case LayoutType.Layout1:
                BackButtonText = "Cancel";
                SlidingContentService.Instance.CloseSlidingContent<AddProjectViewModel>(null);
                break;
            case LayoutType.Layout2:
                CurrentLayout = LayoutType.Layout1;
                BackButtonText = "Cancel";
                SaveButton = "Next";
                break;
            case LayoutType.Layout3:
                CurrentLayout = LayoutType.Layout2;
                BackButtonText = "Back";
                SaveButton = "Next";
                break;
            case LayoutType.Layout4:
                CurrentLayout = LayoutType.Layout3;
                BackButtonText = "Back";
                SaveButton = "Next";
                break;
            default:
                CurrentLayout = LayoutType.Layout1;
                break;
        }

        ApplicationServiceProvider.UserAppService.SaveAuditLogs("Cancel Project", "Project.Project.Service");
    }

    /// <summary>
    /// Keeps the selected apartment's mode list in step with the checkbox ticks.
    /// </summary>
    private void ModePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (SelectedApartment == null) return;
        // Only the IsSelected property matters; other changes on a mode are ignored.
        if (e.PropertyName == "IsSelected")
        {
            if (sender is not GetModeDto mode) return;

            // The first apartment anywhere in the project with the selected name gets the mode,
            // and loses it when the user unselects it (not when SelectedModes clears the ticks).
            var selectedApartment = ProjectLocal.Blocs.SelectMany(b => b.Floors).SelectMany(f => f.Apartments).FirstOrDefault(a => a.Name == SelectedApartment.Name);

            if (selectedApartment?.ApartmentModes != null && !mode.IsSelected && !_isShowingModes)
                selectedApartment.ApartmentModes.Remove(selectedApartment.ApartmentModes.FirstOrDefault(am => am.ModeId == mode.Id));

            if (selectedApartment != null && mode.IsSelected)
            {
                // A null list is created here so the first ticked mode has somewhere to go.
                selectedApartment.ApartmentModes ??= new ObservableCollection<ApartmentMode>();

                // A mode already stored for the apartment is not added twice, so the re-ticking
                // done by SelectedModes adds nothing new.
                if (!selectedApartment.ApartmentModes.Any(am => am.ModeId == mode.Id))
                {
                    // The floor is found by reference, so it is the floor that holds this exact
                    // apartment object.
                    var floorName = ProjectLocal.Blocs
                        .SelectMany(b => b.Floors)
                        .FirstOrDefault(f => f.Apartments.Contains(selectedApartment))?.Name;

                    selectedApartment.ApartmentModes.Add(new ApartmentMode
                    {
                        ModeId = mode.Id,
                        ApartmentName = selectedApartment.Name,
                        FloorName = floorName
                    });
                }
            }
        }
    }

    /// <summary>
    /// Fills empty apartment data before saving, with apartments on the first floor of the first
    /// bloc as templates. Apartments on floor "1" of bloc "A" with no facade id get the first
    /// loaded facade and type.
    /// </summary>
    private void SetValueForOtherFloor()
    {
        // An apartment whose Price equals this value takes the template's price below; any other
        // price is kept.
        var price = 100000;
        try
        {
            // FirstOrDefault().Id throws on an empty list; the catch below then ends the whole
            // fill at that point.
            var facade = new ApartmentFacade
            {
                Id = ApartmentFacades.FirstOrDefault().Id,
                Name = ApartmentFacades.FirstOrDefault()?.Name
            };
            var type = new ApartmentType { Id = ApartmentTypes.FirstOrDefault().Id, Name = ApartmentTypes.FirstOrDefault()?.Name };
            foreach (var bloc in ProjectLocal.Blocs)
            {
                foreach (var floor in bloc.Floors)
                {
                    foreach (var apartment in floor.Apartments)
                    {
                        // Guarantees non-null type, facade and modes, so the Id checks and Count
                        // below cannot hit null.
                        apartment.ApartmentType ??= new ApartmentType();
                        apartment.ApartmentFacade ??= new ApartmentFacade();
                        apartment.ApartmentModes ??= new ObservableCollection<ApartmentMode>();

                        // These template apartments share the single facade and type instances
                        // built above when their own are empty.
                        if (floor.Name == "1" && bloc.Name == "A" && apartment.ApartmentFacadeId == Guid.Empty)
                        {
                            apartment.ApartmentFacadeId = apartment.ApartmentFacadeId == Guid.Empty ? facade.Id : apartment.ApartmentFacadeId;
                            apartment.ApartmentTypeId = apartment.ApartmentTypeId == Guid.Empty ? type.Id : apartment.ApartmentTypeId;
                            apartment.ApartmentType = apartment.ApartmentType.Id == Guid.Empty ? type : apartment.ApartmentType;
                            apartment.ApartmentFacade = apartment.ApartmentFacade.Id == Guid.Empty ? facade : apartment.ApartmentFacade;
                        }
                        else
                        {
                            // Every other apartment copies from the same-named template; with no
                            // template of that name it is left as is.
                            var appartmentSettings = GetApartmentSettingsByName(apartment.Name);
                            if (appartmentSettings != null)
                            {
                                // Size 100 and Description "Description" count as unset and are
                                // replaced by the template's values; other values are kept.
                                apartment.Size = apartment.Size == 100 ? appartmentSettings.Size : apartment.Size;
                                apartment.Description = apartment.Description == "Description" ? appartmentSettings.Description : apartment.Description;
                                apartment.Price = apartment.Price == price ? appartmentSettings.Price : apartment.Price;
                                // Amount is computed after Price may have taken the template's
                                // price, so it matches the price that is saved. Example: size 80
                                // at the template price 1200 gives an amount of 96000.
                                apartment.Amount = (decimal)apartment.Size.Value * apartment.Price;
                                apartment.ApartmentFacadeId = apartment.ApartmentFacadeId == Guid.Empty ? appartmentSettings.ApartmentFacadeId : apartment.ApartmentFacadeId;
                                apartment.ApartmentTypeId = apartment.ApartmentTypeId == Guid.Empty ? appartmentSettings.ApartmentTypeId : apartment.ApartmentTypeId;
                                apartment.ApartmentType = apartment.ApartmentType.Id == Guid.Empty ? appartmentSettings.ApartmentType : apartment.ApartmentType;
                                apartment.ApartmentFacade = apartment.ApartmentFacade.Id == Guid.Empty ? appartmentSettings.ApartmentFacade : apartment.ApartmentFacade;
                                // ApartmentModes was already set to an empty collection above if
                                // it was null, so an empty one takes the template's modes.
                                apartment.ApartmentModes = apartment.ApartmentModes.Count == 0 && appartmentSettings.ApartmentModes is not null
                                    ? appartmentSettings.ApartmentModes : apartment.ApartmentModes;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Applies the picked type or facade to every apartment named like SelectedApartment, and only
    /// in blocs that have a SelectedFloor; other blocs are skipped entirely.
    /// </summary>
    private void SetApartmentFaCadeAndApartmentType(Guid id, string name, string type)
    {
        foreach (var bloc in ProjectLocal.Blocs)
        {
            foreach (var floor in bloc.Floors)
            {
                if (bloc.SelectedFloor == null)
                    continue;

                // The apartments are copied to a list first; the first apartment of each floor is
                // updated after all the others.
                var apartments = floor.Apartments.ToList();
                var first = apartments.FirstOrDefault();


                foreach (var apartment in apartments.Skip(1))
                {
                    UpdateApartmentTypeAndFacade(apartment, id, name, type);
                }

                if (first != null)
                    UpdateApartmentTypeAndFacade(first, id, name, type);
            }
        }
    }

    /// <summary>
    /// The apartment is dynamic, so its members are bound at run time, and a missing member throws
    /// RuntimeBinderException only when reached.
    /// </summary>
    private void UpdateApartmentTypeAndFacade(dynamic apartment, Guid id, string name, string type)
    {
        // Any apartment with the selected apartment's name is changed, on any floor of any bloc
        // passed in.
        if (apartment.Name == SelectedApartment.Name)
        {
            if (type == ProjectConstants.SelectedType)
            {
                // A type object of another id is replaced, not renamed: it keeps its own id and may
                // be shared with other apartments that got the same instance through
                // SetValueForOtherFloor.
                if (apartment.ApartmentType == null || apartment.ApartmentType.Id != id)
                    apartment.ApartmentType = new ApartmentType
                    {
                        Id = id,
                        Name = name
                    };

                apartment.ApartmentTypeId = id;

                // The name is also set on a kept object whose id already matches, which changes it
                // for every apartment that shares that instance.
                apartment.ApartmentType.Name = name;
            }
            else if (type == ProjectConstants.SelectedAppartmentFacade)
            {
                // A facade object of another id is replaced, for the same reason as the type above.
                if (apartment.ApartmentFacade == null || apartment.ApartmentFacade.Id != id)
                    apartment.ApartmentFacade = new ApartmentFacade
                    {
                        Id = id,
                        Name = name
                    };

                apartment.ApartmentFacadeId = id;
                apartment.ApartmentFacade.Name = name;
            }
        }
    }

    /// <summary>
    /// Runs after the toggle has already changed, so the message asks about the new state: enable
    /// when it is now on, disable when now off.
    /// </summary>
    private void ShowConfirmAutoFillStatusChange()
    {
        // Confirm only closes the slider and keeps the new state. Cancel sets the skip flag before
        // reverting, so the subscription sees the flag and does not reopen the dialog.
        ConfirmSliderVm = new ConfirmSliderViewModel(
            onConfirm: () =>
            {
                IsOpenConfirmView = false;
                return Task.CompletedTask;
            },
            onCancel: () =>
            {
                _isJustCancelledAutoFillConfirmation = true;
                IsAutoFillEnabled = !IsAutoFillEnabled; // Revert the toggle state
                IsOpenConfirmView = false;
                return Task.CompletedTask;
            },
            message: IsAutoFillEnabled ? "AreYouSureYouWantToEnableAutoFill" : "AreYouSureYouWantToDisableAutoFill"
        );

        // Opening the slider also freezes the view after the 150 ms throttle.
        IsOpenConfirmView = true;
    }

    #endregion

    #region Nesting

    /// <summary>
    /// The wizard steps in order; SaveProject moves forward through them and CancelButton moves
    /// back.
    /// </summary>
    public enum LayoutType
    {
        Layout1,
        Layout2,
        Layout3,
        Layout4
    }

    #endregion


    /// <summary>
    /// Set only by the cancel callback and cleared by the next toggle change, which it swallows.
    /// </summary>
    private bool _isJustCancelledAutoFillConfirmation = false;
    /// <summary>
    /// True only while SelectedModes clears the ticks, so ModePropertyChanged skips removing modes.
    /// </summary>
    private bool _isShowingModes;
}
