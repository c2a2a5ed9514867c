/*
 * Runs a three-page wizard that creates a new project or edits an existing one, where a project
 * holds premises, parkings and blocs of floors of apartments. The constructor picks create or edit
 * mode by whether a project DTO is passed, and OnLoadAsync builds the page view models and loads
 * the type, facade and mode lists that apartments select from by index. CancelCommand and
 * SaveCommand move CurrentPage back and forward, and on the last page SaveProject asks for
 * confirmation before doing any work. Create mode sends the whole tree in one CreateProjectDto,
 * while edit mode compares the pages against the loaded ProjectDto, creates new children at once,
 * updates the kept ones, then deletes the dropped ones. The page view models receive this instance
 * and share its lookup lists, its overlay flags and the single ConfirmSliderVm slot.
 */
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Statistics;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects;
using CytaVex.Projects.Blocs;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Blocs.Floors;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Projects.Statistics;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject.Pages;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace CytaVex.Modules.Promotions.ViewModels.AddEditProject;

/// <summary>
/// Hosts the state shared by the wizard pages: the lookup lists, the auto-fill switches and the
/// overlay flags for the confirm, merge and rename views, together with the navigation and save
/// logic.
/// </summary>
public class AddEditProjectViewModel : LazyLoadedViewModelBase
{
    #region Services

    /// <summary>
    /// The edit path uses these services to create, delete and update child entities one by one,
    /// while the create path sends the whole tree through _projectAppService in a single call.
    /// </summary>
    private readonly IApartmentAppService _apartmentAppService;
    private readonly IApartmentFacadeAppService _apartmentFacadeAppService;
    private readonly IApartmentTypeAppService _apartmentTypeAppService;
    private readonly IBlocAppService _blocAppService;
    private readonly IFloorAppService _floorAppService;
    private readonly IModeAppService _modeAppService;
    private readonly IParkingAppService _parkingAppService;
    private readonly IPremiseAppService _premiseAppService;
    private readonly IProjectAppService _projectAppService;
    /// <summary>
    /// Called only at the end of an edit, so the server recomputes the statistics after all child
    /// changes; the create path computes them on the client in CalculateStatistics.
    /// </summary>
    private readonly IProjectStatisticsAppService _projectStatisticsAppService;

    #endregion

    #region Public Fields

    /// <summary>
    /// Filled in SetTypesFacadesAndModes. Apartments refer to entries by position
    /// (SelectedTypeIndex, SelectedFacadeIndex), so replacing or reordering these lists after a
    /// selection changes which Id TypeIdOf and FacadeIdOf return.
    /// </summary>
    public List<GetApartmentTypeDto> Types = [];
    public List<GetApartmentFacadeDto> Facades = [];
    public List<GetModeDto> Modes = [];

    #endregion

    #region Private Fields

    /// <summary>
    /// A cancel button on a confirm slider sets one of these guards just before flipping its switch
    /// back. The matching WhenAnyValue subscriber then sees the guard, clears it and returns, so
    /// undoing a change does not open a second confirmation.
    /// </summary>
    private bool _isJustCancelledAutoFillConfirmation;
    private bool _isJustCancelledAutoFillBetweenBlocsConfirmation;

    #endregion

    #region Constructors

    public AddEditProjectViewModel(
        IApartmentAppService apartmentAppService,
        IApartmentFacadeAppService apartmentFacadeAppService,
        IApartmentTypeAppService apartmentTypeAppService,
        IBlocAppService blocAppService,
        IFloorAppService floorAppService,
        IModeAppService modeAppService,
        IParkingAppService parkingAppService,
        IPremiseAppService premiseAppService,
        IProjectAppService projectAppService,
        IProjectStatisticsAppService projectStatisticsAppService,
        GetProjectDto? projectDto = default)
    {
        _apartmentAppService = apartmentAppService;
        _apartmentFacadeAppService = apartmentFacadeAppService;
        _apartmentTypeAppService = apartmentTypeAppService;
        _blocAppService = blocAppService;
        _floorAppService = floorAppService;
        _modeAppService = modeAppService;
        _parkingAppService = parkingAppService;
        _premiseAppService = premiseAppService;
        _projectAppService = projectAppService;
        _projectStatisticsAppService = projectStatisticsAppService;

        // A non-null DTO means edit mode. Otherwise a blank GetProjectDto stands in, and its Id is
        // what CreateParkings copies into ProjectId.
        IsEditMode = projectDto != null;
        ProjectDto = projectDto ?? new GetProjectDto();

        // Both switches are set before PropertiesObservation subscribes, so their starting values
        // arrive as the first emission, which Skip(1) drops, and no confirmation opens during
        // construction. Auto-fill starts on for a new project and off when editing.
        IsAutoFillEnabled = !IsEditMode;
        IsAutoFillBetweenBlocsEnabled = false;

        // Must run before InitializeAsync. WhenAnyValue emits the current value when it
        // subscribes, so the button texts are set right away from CurrentPage's initial value.
        PropertiesObservation();

        // This construction is fire-and-forget. A faulted load goes to the app's exception
        // handler, which logs it and tells the user.
        var task = InitializeAsync();
        task.ContinueWith(t =>
        {
            // Flatten unwraps nested AggregateExceptions into a single level before the exception
            // is handed to the shared handler.
            if (t.Exception != null) RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Each load resets to the first page. The other two pages are built only after the lookup
    /// lists are awaited, so their constructors see the filled Types, Facades and Modes lists
    /// rather than the empty starting ones.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        CurrentPage = AddEditProjectViewPage.BasicFieldsPage;
        // Made before the first wait, so that the view binds it from the start: a picker bound
        // while it was still missing writes its empty text back over the country and the city.
        BasicFieldsPageVm = new AddEditProjectBasicFieldsViewModel(this);
        await SetTypesFacadesAndModes();

        LocalAndParkingPageVm = new AddEditProjectLocalAndParkingViewModel(this);
        // Made through the service provider, with this instance as an extra argument, so the
        // container supplies this page's other dependencies.
        BlocsFloorsAndApartmentsPageVm =
            (AddEditProjectBlocsFloorsAndApartmentsViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditProjectBlocsFloorsAndApartmentsViewModel), this);
    }

    #endregion

    #region Properties Observation

    private void PropertiesObservation()
    {
        // Keeps the footer labels in step with what CancelCommand and SaveCommand do on each page.
        // On the first page the left button closes, on later pages it goes back, and only on the
        // last page does the right button save.
        this.WhenAnyValue(vm => vm.CurrentPage).Subscribe(_ =>
        {
            switch (CurrentPage)
            {
                case AddEditProjectViewPage.BasicFieldsPage:
                    SetCancelAndSaveButtonText("Cancel", "Next");
                    break;
                case AddEditProjectViewPage.LocalAndParkingPage:
                    SetCancelAndSaveButtonText("Back", "Next");
                    break;
                case AddEditProjectViewPage.BlocsFloorsAndApartmentsPage:
                    SetCancelAndSaveButtonText("Back", "Save");
                    break;
                default:
                    SetCancelAndSaveButtonText("Cancel", "Save");
                    break;
            }
        });

        // Throttle waits until the three flags have stayed unchanged for 150 ms and then uses
        // their latest combined value. If a confirm closes and a rename opens within that window,
        // IsFreezeView stays true and does not blink off. Throttle emits on a background
        // scheduler, so the value is moved back to the UI thread before the bound property is set.
        this.WhenAnyValue(x => x.IsOpenConfirmView, x => x.IsOpenMergeApartmentsView, x => x.IsOpenRenameView)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                IsFreezeView = IsOpenConfirmView || IsOpenMergeApartmentsView || IsOpenRenameView;
            });

        // The subscriber runs after the switch has already changed. It either consumes the guard
        // that a cancel left behind or asks the user to confirm the new value.
        this.WhenAnyValue(x => x.IsAutoFillEnabled)
            .Skip(1)
            .Subscribe(_ =>
            {
                if (_isJustCancelledAutoFillConfirmation)
                {
                    _isJustCancelledAutoFillConfirmation = false;
                    return;
                }

                ShowConfirmAutoFillStatusChange();
            });

        this.WhenAnyValue(x => x.IsAutoFillBetweenBlocsEnabled)
            .Skip(1)
            .Subscribe(_ =>
            {
                if (_isJustCancelledAutoFillBetweenBlocsConfirmation)
                {
                    _isJustCancelledAutoFillBetweenBlocsConfirmation = false;
                    return;
                }

                ShowConfirmAutoFillBetweenBlocsStatusChange();
            });
    }

    #endregion

    #region Observed Properties

    /// <summary>
    /// In edit mode this is the loaded snapshot. Every Generate* method compares the pages against
    /// its Premises, Parkings and Blocs by Id. It is a plain property, so replacing it does not
    /// notify bindings.
    /// </summary>
    public GetProjectDto ProjectDto { get; set; }

    [Reactive] public bool IsEditMode { get; set; }

    [Reactive] public bool IsAutoFillEnabled { get; set; }

    [Reactive] public bool IsAutoFillBetweenBlocsEnabled { get; set; }

    [Reactive] public bool IsFreezeView { get; set; }

    [Reactive] public bool IsOpenConfirmView { get; set; }

    [Reactive] public ConfirmSliderViewModel? ConfirmSliderVm { get; set; }

    [Reactive] public bool IsOpenMergeApartmentsView { get; set; }

    [Reactive] public MergeApartmentsViewModel? MergeApartmentsVm { get; set; }

    [Reactive] public bool IsOpenRenameView { get; set; }

    [Reactive] public RenameUnitViewModel? RenameUnitVm { get; set; }

    #endregion

    /// <summary>Mono-instance : ouvre la modale de renommage (rename quoi + valeur courante), qui ne remplace pas la sous-page.</summary>
    public void OpenRenameUnit(string titleKey, string currentName, Action<string> apply)
    {
        // Each call replaces RenameUnitVm. Confirming passes the new name to the caller's delegate
        // and then closes the overlay, while cancelling only closes it.
        RenameUnitVm = new RenameUnitViewModel(titleKey, currentName, renamed =>
        {
            apply(renamed);
            IsOpenRenameView = false;
            return Task.CompletedTask;
        }, () =>
        {
            IsOpenRenameView = false;
            return Task.CompletedTask;
        });
        IsOpenRenameView = true;
    }

    public event EventHandler<ApartmentModel>? ApartmentPropertiesChangedEvent;

    /// <summary>
    /// Auto-fill gates the event: when IsAutoFillEnabled is off, apartment edits are not passed on
    /// to subscribers.
    /// </summary>
    public void ApartmentPropertiesChanged(ApartmentModel apartment)
    {
        if (IsAutoFillEnabled)
        {
            ApartmentPropertiesChangedEvent?.Invoke(this, apartment);
        }
    }

    /// <summary>Helper to get the Type Guid from an apartment's selected type index.</summary>
    private Guid TypeIdOf(ApartmentModel apartment)
    {
        // An index of -1 (nothing selected) or one past the end throws. During a save the
        // AppException aborts the work and reaches SaveProject's catch. For example, with three
        // types an index of 3 throws and an index of 2 returns Types[2].Id.
        if (apartment.SelectedTypeIndex < 0 || apartment.SelectedTypeIndex >= Types.Count)
            throw new AppException(string.Format(LanguageLocalizer.Instance["TheUnitHasNoType"], apartment.Name));
        return Types[apartment.SelectedTypeIndex].Id;
    }

    /// <summary>Helper to get the Facade Guid from an apartment's selected facade index.</summary>
    private Guid FacadeIdOf(ApartmentModel apartment)
    {
        // Uses the same bounds rule as TypeIdOf, applied to the facade list.
        if (apartment.SelectedFacadeIndex < 0 || apartment.SelectedFacadeIndex >= Facades.Count)
            throw new AppException(string.Format(LanguageLocalizer.Instance["TheUnitHasNoFacade"], apartment.Name));
        return Facades[apartment.SelectedFacadeIndex].Id;
    }

    /// <summary>
    /// The three loads run one after another, and each list is replaced whole. If one load throws,
    /// the later lists keep their previous contents.
    /// </summary>
    private async Task SetTypesFacadesAndModes()
    {
        Types = await _apartmentTypeAppService.GetAllTypesFromDB();
        Facades = await _apartmentFacadeAppService.GetAllFacadesFromDB();
        Modes = await _modeAppService.GetAllModesFromDB();
    }

    #region Pages

    [Reactive] public AddEditProjectViewPage CurrentPage { get; set; }

    [Reactive] public AddEditProjectBasicFieldsViewModel? BasicFieldsPageVm { get; set; }

    [Reactive] public AddEditProjectLocalAndParkingViewModel? LocalAndParkingPageVm { get; set; }

    [Reactive] public AddEditProjectBlocsFloorsAndApartmentsViewModel? BlocsFloorsAndApartmentsPageVm { get; set; }

    private void SetCancelAndSaveButtonText(string cancelText, string saveText)
    {
        CancelButtonText = cancelText;
        SaveButtonText = saveText;
    }

    [Reactive] public string CancelButtonText { get; set; }

    [Reactive] public string SaveButtonText { get; set; }

    #endregion

    #region Commands

    /// <summary>
    /// The property is expression-bodied, so every read builds a new command. Confirming closes
    /// this sliding content and cancelling does nothing. Without a classic desktop lifetime the
    /// command returns without asking and without closing.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        var confirmationViewModel = new ConfirmationViewModel(() =>
        {
            SlidingContentService.Instance.CloseSlidingContent<AddEditProjectViewModel>(this);
            return Task.CompletedTask;
        }, LanguageLocalizer.Instance["AreYouSureYouWantToCloseThePage"], default, null, () => Task.CompletedTask);

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;

        var confirmationWindow = new ConfirmationWindow
        {
            DataContext = confirmationViewModel
        };
        await confirmationWindow.ShowDialog(lifetime.MainWindow!);
    });

    /// <summary>
    /// Steps back one page, or asks to close from the first page and from any page value outside
    /// the three known ones.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CancelCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        switch (CurrentPage)
        {
            case AddEditProjectViewPage.BasicFieldsPage:
                await CloseCommand.Execute();
                break;
            case AddEditProjectViewPage.LocalAndParkingPage:
                CurrentPage = AddEditProjectViewPage.BasicFieldsPage;
                break;
            case AddEditProjectViewPage.BlocsFloorsAndApartmentsPage:
                CurrentPage = AddEditProjectViewPage.LocalAndParkingPage;
                break;
            default:
                await CloseCommand.Execute();
                break;
        }
    });

    /// <summary>
    /// Validation runs first, for every page. The first two pages only advance, and the last page
    /// opens the save confirmation. A page value outside the three known ones throws.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        if (!ValidateInputs()) return;
        switch (CurrentPage)
        {
            case AddEditProjectViewPage.BasicFieldsPage:
                CurrentPage = AddEditProjectViewPage.LocalAndParkingPage;
                break;

            case AddEditProjectViewPage.LocalAndParkingPage:
                CurrentPage = AddEditProjectViewPage.BlocsFloorsAndApartmentsPage;
                break;

            case AddEditProjectViewPage.BlocsFloorsAndApartmentsPage:
                await SaveProject(false);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    });

    /// <summary>
    /// Saves as a draft from any page once the current page passes validation, without visiting the
    /// remaining pages.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveAsDraftCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        if (!ValidateInputs()) return;
        await SaveProject(true);
    });

    /// <summary>
    /// Checks only the project name, and only while the first page is showing, so validation always
    /// passes on the other two pages. For example, an empty name on the first page shows the error
    /// and returns false.
    /// </summary>
    private bool ValidateInputs()
    {
        var anyInputsAreWrong = false;
        var errorMessage = "";
        if (CurrentPage == AddEditProjectViewPage.BasicFieldsPage && string.IsNullOrEmpty(BasicFieldsPageVm!.Name))
        {
            errorMessage = "Project name is required";
            anyInputsAreWrong = true;
        }

        if (anyInputsAreWrong)
        {
            DisplayError(errorMessage, 2);
            return false;
        }

        return true;
    }

    #endregion

    #region Confirm Slider

    /// <summary>
    /// The switch already holds its new value, so the message key names the change just made:
    /// turning it on shows the "enable" message. Confirming keeps the value. Cancelling sets the
    /// guard before flipping the switch back, because the WhenAnyValue subscriber runs during that
    /// assignment and must already see the guard.
    /// </summary>
    private void ShowConfirmAutoFillStatusChange()
    {
        var messageKey = IsAutoFillEnabled ? "AreYouSureYouWantToEnableAutoFill" : "AreYouSureYouWantToDisableAutoFill";
        ConfirmSliderVm =
            new ConfirmSliderViewModel
            (
                () =>
                {
                    IsOpenConfirmView = false;
                    return Task.CompletedTask;
                },
                () =>
                {
                    _isJustCancelledAutoFillConfirmation = true;
                    IsAutoFillEnabled = !IsAutoFillEnabled;
                    IsOpenConfirmView = false;
                    return Task.CompletedTask;
                },
                messageKey
            );
        IsOpenConfirmView = true;
    }

    /// <summary>
    /// Uses the same message keys and the same guard-then-flip order as the plain auto-fill switch.
    /// It writes to the same ConfirmSliderVm and IsOpenConfirmView, so opening it replaces any
    /// other pending confirm slider.
    /// </summary>
    private void ShowConfirmAutoFillBetweenBlocsStatusChange()
    {
        var messageKey = IsAutoFillBetweenBlocsEnabled
            ? "AreYouSureYouWantToEnableAutoFill"
            : "AreYouSureYouWantToDisableAutoFill";
        ConfirmSliderVm =
            new ConfirmSliderViewModel
            (
                () =>
                {
                    IsOpenConfirmView = false;
                    return Task.CompletedTask;
                },
                () =>
                {
                    _isJustCancelledAutoFillBetweenBlocsConfirmation = true;
                    IsAutoFillBetweenBlocsEnabled = !IsAutoFillBetweenBlocsEnabled;
                    IsOpenConfirmView = false;
                    return Task.CompletedTask;
                },
                messageKey
            );
        IsOpenConfirmView = true;
    }

    #endregion

    #region Save & Complete pending actions

    /// <summary>
    /// The real work runs inside the confirm callback, so nothing is sent unless the user confirms.
    /// Loaded(false) and Loaded(true) bracket it, and the finally block makes the second call run
    /// even when the save throws. Any exception is logged with the project Id and the mode, then
    /// shown to the user, and the page stays open.
    /// </summary>
    private async Task SaveProject(bool isFromDraft)
    {
        var confirmationViewModel = new ConfirmationViewModel(async () =>
        {
            Loaded(false);
            try
            {
                if (!IsEditMode)
                    await CreateProjectAsync(isFromDraft);
                else
                    await EditProjectAsync(isFromDraft);
            }
            catch (Exception exp)
            {
                AppLog.Error(exp, "Enregistrement de la promotion {Project} ({Mode})", ProjectDto.Id,
                    IsEditMode ? "edit" : "create");
                DisplayError(LanguageLocalizer.Instance[exp.Message], 5);
            }
            finally
            {
                Loaded(true);
            }
        }, LanguageLocalizer.Instance["AreYouSureYouWantToSaveTheProject"], default, null, () => Task.CompletedTask);

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;
        var confirmationWindow = new ConfirmationWindow
        {
            DataContext = confirmationViewModel
        };
        await confirmationWindow.ShowDialog(lifetime.MainWindow!);
    }

    /// <summary>
    /// Builds the whole project tree from the pages and sends it in one CreateAsync call. The
    /// construction template, the pending actions and the close all wait until the server has
    /// returned the new project.
    /// </summary>
    private async Task CreateProjectAsync(bool isFromDraft)
    {
        var locals = await CreateLocals();
        var parkings = await CreateParkings();
        var blocs = await CreateBlocs();

        var projectDto = new CreateProjectDto
        {
            IsDraft = isFromDraft,
            Name = BasicFieldsPageVm!.Name,
            ProjectDate = BasicFieldsPageVm.EndDate?.ToDateTime(default),
            CurrentProjectStatus = (ProjectStatus)BasicFieldsPageVm.SelectedStatusIndex,
            ReferencePriceByM2 = BasicFieldsPageVm.ReferencePriceByM2,
            ReferencePriceByParking = BasicFieldsPageVm.ReferencePriceByParking,
            Description = BasicFieldsPageVm.Description,
            Address = BasicFieldsPageVm.Address,
            City = BasicFieldsPageVm.City,
            Country = BasicFieldsPageVm.Country,
            Premises = locals,
            Parkings = parkings,
            Blocs = blocs
        };
        // Statistics are filled after the initializer because CalculateStatistics reads the
        // finished Blocs, Parkings and Premises lists.
        projectDto.ProjectStats = CalculateStatistics(projectDto);
        var createdProject = await _projectAppService.CreateAsync(projectDto);
        // A null result stops here, so no template is applied, no pending action runs and the page
        // stays open.
        if (createdProject is null)
        {
            DisplayError("Unknown error occured while trying to save the project. Try again", 3);
            return;
        }

        await ApplyConstructionTemplateAsync(createdProject.Id);

        // Gathers the pending actions in page order (bloc, then floor, then apartment) and runs
        // them only after the project exists.
        var pendingActions = BlocsFloorsAndApartmentsPageVm!.Blocs
            .SelectMany(b => b.Floors)
            .SelectMany(f => f.Apartments)
            .SelectMany(a => a.PendingActions)
            .ToList();
        await CompletePendingActions(pendingActions);
        SlidingContentService.Instance.CloseSlidingContent<AddEditProjectViewModel>(this);
    }

    /// <summary>If a construction template was selected, apply it (carrier-generic; chosen start date) once the project exists.</summary>
    private async Task ApplyConstructionTemplateAsync(Guid projectId)
    {
        // With no template chosen nothing is applied. A failure is logged and shown but does not
        // stop the pending actions or the close that follow. Without a chosen start date, today's
        // date is used.
        var template = BasicFieldsPageVm!.SelectedTemplate;
        if (template is null) return;
        try
        {
            var templateService = ApplicationServiceProvider.ResolveService<IConstructionTemplateAppService>();
            await templateService.ApplyToCarrierAsync(PromotionCarrierProvider.Ref(projectId), template.Id,
                BasicFieldsPageVm.ConstructionStart ?? DateTime.Today);
        }
        catch (Exception exp)
        {
            AppLog.Error(exp, "Application du modèle de chantier au projet {Project}", projectId);
            DisplayError(exp.Message, 4);
        }
    }

    private async Task<List<CreatePremiseDto>> CreateLocals()
    {
        // The method has no await, so it finishes synchronously. A missing size becomes 0 before
        // the cast to int, and each premise starts as Available.
        return LocalAndParkingPageVm!.Locals.Select(local => new CreatePremiseDto
        {
            Name = local.Name,
            Size = (int)local.Size.GetValueOrDefault(),
            Status = Status.Available
        }).ToList();
    }

    private async Task<List<CreateParkingDto>> CreateParkings()
    {
        // ProjectId comes from ProjectDto, which in create mode is the blank DTO made in the
        // constructor.
        return LocalAndParkingPageVm!.Parkings.Select(parking => new CreateParkingDto
        {
            Name = parking.Name,
            ProjectId = ProjectDto.Id,
            Status = Status.Available
        }).ToList();
    }

    private async Task<List<CreateBlocDto>> CreateBlocs()
    {
        // Mirrors the page tree into nested create DTOs, so a single CreateAsync call on the
        // project carries every bloc, floor and apartment.
        var blocs = new List<CreateBlocDto>();

        foreach (var bloc in BlocsFloorsAndApartmentsPageVm!.Blocs)
        {
            var floors = new List<CreateFloorDto>();
            foreach (var floor in bloc.Floors)
            {
                var apartments = new List<CreateApartmentDto>();
                foreach (var apartment in floor.Apartments)
                {
                    // Only the Ids of the selected modes are kept, each wrapped in an
                    // ApartmentMode.
                    var selectedAppModes = apartment.GetAllSelectedModes().Select(m => m.Dto).ToList();

                    var apartmentDto = new CreateApartmentDto
                    {
                        Name = apartment.Name,
                        Description = apartment.Description,
                        Size = apartment.Size.GetValueOrDefault(),
                        Price = apartment.Price,
                        RestOfPayments = (decimal)apartment.Size.GetValueOrDefault() * apartment.Price.GetValueOrDefault(),
                        ApartmentTypeId = TypeIdOf(apartment),
                        ApartmentFacadeId = FacadeIdOf(apartment),
                        Status = Status.Available,
                        ReferencePrice = BasicFieldsPageVm.ReferencePriceByM2,
                        ApartmentModes = selectedAppModes.Select(mode => new ApartmentMode { ModeId = mode.Id })
                            .ToList()
                    };
                    apartments.Add(apartmentDto);
                }

                var floorDto = new CreateFloorDto
                {
                    Name = floor.Name,
                    Apartments = apartments
                };
                floors.Add(floorDto);
            }

            var blocDto = new CreateBlocDto
            {
                Name = bloc.Name,
                Floors = floors
            };
            blocs.Add(blocDto);
        }

        return blocs;
    }

    /// <summary>
    /// The order matters. The Generate* calls create new children on the server at once,
    /// UpdateAsync then sends the kept ones, deletions follow, and modes, pending actions and
    /// server statistics come last. If a step throws, the steps before it stay applied.
    /// </summary>
    private async Task EditProjectAsync(bool isFromDraft)
    {
        var (locals, localsToRemove) = await GenerateEditedLocalsAndToRemoveLocals();
        var (parkings, parkingsToRemove) = await GenerateEditedParkingsAndToRemoveParkings();
        var (blocs, blocsToRemove, floorsToRemove, apartmentsToRemove, apartmentsWithModes) =
            await GenerateEditedBlocsAndToRemoveBlocsFloorsAndApartments();

        var projectDto = new EditProjectDto
        {
            Id = ProjectDto.Id,
            RowVersion = ProjectDto.RowVersion,
            IsDraft = isFromDraft,
            Name = BasicFieldsPageVm!.Name,
            ProjectDate = BasicFieldsPageVm.EndDate?.ToDateTime(default),
            CurrentProjectStatus = (ProjectStatus)BasicFieldsPageVm.SelectedStatusIndex,
            ReferencePriceByM2 = BasicFieldsPageVm.ReferencePriceByM2,
            ReferencePriceByParking = BasicFieldsPageVm.ReferencePriceByParking,
            Description = BasicFieldsPageVm.Description,
            Address = BasicFieldsPageVm.Address,
            City = BasicFieldsPageVm.City,
            Country = BasicFieldsPageVm.Country,
            Premises = locals,
            Parkings = parkings,
            Blocs = blocs
        };

        await _projectAppService.UpdateAsync(projectDto);
        // Runs after UpdateAsync. This method deletes apartments before floors and floors before
        // blocs.
        await RemoveTheRemovedEntities(localsToRemove, parkingsToRemove, blocsToRemove, floorsToRemove,
            apartmentsToRemove);
        // Mode selections are sent separately for each apartment, after the update, from the list
        // that GenerateEditedBlocsAndToRemoveBlocsFloorsAndApartments collected.
        await EditApartmentModesInAllApartments(apartmentsWithModes);
        var pendingActions = BlocsFloorsAndApartmentsPageVm!.Blocs
            .SelectMany(b => b.Floors)
            .SelectMany(f => f.Apartments)
            .SelectMany(a => a.PendingActions)
            .ToList();
        await CompletePendingActions(pendingActions);
        // The server recomputes statistics from its stored data once every change has gone
        // through.
        await _projectStatisticsAppService.UpdateProjectStatisticsAsync(projectDto.Id);
        SlidingContentService.Instance.CloseSlidingContent<AddEditProjectViewModel>(this);
    }

    /// <summary>
    /// Matches the page's premises to the snapshot by Id. For example, if the snapshot holds {A, B}
    /// and the page holds {A, new C}, then A is mapped from the snapshot with its name and size
    /// replaced, C is created right away, and B is returned for removal.
    /// </summary>
    private async Task<(List<EditPremiseDto> locals, List<GetPremiseDto> localsToRemove)>
        GenerateEditedLocalsAndToRemoveLocals()
    {
        var previousLocals = ProjectDto.Premises ?? [];
        var idsOfPreviousLocals = previousLocals.Select(l => l.Id).ToList();
        var locals = new List<EditPremiseDto>();
        foreach (var loc in LocalAndParkingPageVm!.Locals)
        {
            if (idsOfPreviousLocals.Contains(loc.Id))
            {
                // Mapping from the snapshot keeps the server fields that this page does not edit.
                // Only Name and Size are then overwritten.
                var editPremiseDto = ObjectMapper.Map<EditPremiseDto>(previousLocals[idsOfPreviousLocals.IndexOf(loc.Id)]);
                editPremiseDto.Name = loc.Name;
                editPremiseDto.Size = (int)loc.Size.GetValueOrDefault();

                locals.Add(editPremiseDto);
            }
            else
            {
                // New premises are created here, during the comparison, so they already exist
                // before UpdateAsync runs. They never enter the locals list.
                await _premiseAppService.CreateAsync(new CreatePremiseDto
                    {
                        ProjectId = ProjectDto.Id,
                        Name = loc.Name,
                        Size = (int)loc.Size.GetValueOrDefault(),
                        Status = Status.Available
                    }
                );
            }
        }

        var idsOfCurrentLocals = locals.Select(l => l.Id).ToList();
        // A removal candidate is any snapshot premise whose Id is not among the kept ones. A
        // premise created just now is not in the snapshot, so it cannot be removed.
        var localsToRemove = previousLocals.Where(previousLocal => !idsOfCurrentLocals.Contains(previousLocal.Id))
            .ToList();

        return (locals, localsToRemove);
    }

    /// <summary>
    /// Follows the same matching as the premises, except that only Name is overwritten on a kept
    /// parking.
    /// </summary>
    private async Task<(List<EditParkingDto> parkings, List<GetParkingDto> parkingsToRemove)>
        GenerateEditedParkingsAndToRemoveParkings()
    {
        var previousParkings = ProjectDto.Parkings ?? [];
        var idsOfPreviousParkings = previousParkings.Select(p => p.Id).ToList();
        var parkings = new List<EditParkingDto>();
        foreach (var park in LocalAndParkingPageVm!.Parkings)
        {
            if (idsOfPreviousParkings.Contains(park.Id))
            {
                var editParkingDto = ObjectMapper.Map<EditParkingDto>(previousParkings[idsOfPreviousParkings.IndexOf(park.Id)]);
                editParkingDto.Name = park.Name;

                parkings.Add(editParkingDto);
            }
            else
            {
                await _parkingAppService.CreateAsync(new CreateParkingDto
                    {
                        Name = park.Name,
                        ProjectId = ProjectDto.Id,
                        Status = Status.Available
                    }
                );
            }
        }

        var idsOfCurrentParkings = parkings.Select(p => p.Id).ToList();
        var parkingsToRemove = previousParkings.Where(previousParking => !idsOfCurrentParkings.Contains(previousParking.Id))
            .ToList();

        return (parkings, parkingsToRemove);
    }

    /// <summary>
    /// Compares the page tree with the snapshot tree level by level. A bloc is new if its Id is not
    /// in the snapshot. A floor is new if its bloc is new or its Id is not among that bloc's
    /// previous floors. The same rule applies to apartments within floors. Only kept blocs are
    /// returned for update, and new ones are created here with their whole subtree.
    /// </summary>
    private async Task<(List<EditBlocDto> blocs, List<GetBlocDto> blocsToRemove, List<GetFloorDto> floorsToRemove,
        List<GetApartmentDto> apartmentsToRemove, List<GetApartmentDto> apartmentsWithModes)>
        GenerateEditedBlocsAndToRemoveBlocsFloorsAndApartments()
    {
        var blocs = new List<EditBlocDto>();
        var blocsToRemove = new List<GetBlocDto>();
        var floorsToRemove = new List<GetFloorDto>();
        var apartmentsToRemove = new List<GetApartmentDto>();
        var apartmentsWithModes = new List<GetApartmentDto>();
        var previousBlocs = ProjectDto.Blocs ?? [];
        var previousBlocsIds = previousBlocs.Select(p => p.Id).ToList();

        // These collect the Ids that are kept at each level and drive the removal pass at the end.
        // A floor or apartment is recorded only when it already existed.
        var idsOfCurrentBlocs = new List<Guid>();
        var idsOfCurrentFloors = new List<Guid>();
        var idsOfCurrentApartments = new List<Guid>();
        foreach (var bloc in BlocsFloorsAndApartmentsPageVm!.Blocs)
        {
            var isNewBloc = previousBlocsIds.Contains(bloc.Id) == false;
            var previousFloorsIds = new List<Guid>();
            if (isNewBloc == false)
            {
                previousFloorsIds = previousBlocs[previousBlocsIds.IndexOf(bloc.Id)].Floors.Select(f => f.Id).ToList();
            }

            var floors = new List<EditFloorDto>();
            foreach (var floor in bloc.Floors)
            {
                var isNewFloor = isNewBloc || previousFloorsIds.Contains(floor.Id) == false;
                var previousApartmentsIds = new List<Guid>();
                if (isNewFloor == false)
                {
                    previousApartmentsIds = previousBlocs[previousBlocsIds.IndexOf(bloc.Id)]
                        .Floors[previousFloorsIds.IndexOf(floor.Id)].Apartments.Select(a => a.Id).ToList();
                }

                var apartments = new List<EditApartmentDto>();
                foreach (var apartment in floor.Apartments)
                {
                    // There are three cases. A new apartment in an existing floor is created right
                    // away. A new apartment in a new floor or bloc becomes part of its parent's
                    // create DTO. An existing apartment is mapped from the snapshot and updated.
                    var isNewApartment = isNewBloc || isNewFloor || previousApartmentsIds.Contains(apartment.Id) == false;
                    var selectedAppModes = apartment.GetAllSelectedModes().Select(m => m.Dto).ToList();
                    if (isNewApartment && isNewFloor == false)
                    {
                        // Carries FloorId so the server attaches the apartment to its existing
                        // floor. Its reference price comes from the stored ProjectDto.
                        var createApartmentDto = new CreateApartmentDto
                        {
                            Name = apartment.Name,
                            Description = apartment.Description,
                            Size = apartment.Size.GetValueOrDefault(),
                            Price = apartment.Price,
                            RestOfPayments = (decimal)apartment.Size.GetValueOrDefault() * apartment.Price.GetValueOrDefault(),
                            ApartmentTypeId = TypeIdOf(apartment),
                            ApartmentFacadeId = FacadeIdOf(apartment),
                            FloorId = floor.Id,
                            Status = Status.Available,
                            ReferencePrice = ProjectDto.ReferencePriceByM2,
                            ApartmentModes = selectedAppModes.Select(mode => new ApartmentMode { ModeId = mode.Id })
                                .ToList()
                        };
                       await _apartmentAppService.CreateAsync(createApartmentDto);
                    }
                    else
                    {
                        // For an apartment under a new floor or bloc, this DTO built from page
                        // values is the one later mapped into the parent's create DTO. For an
                        // existing apartment it is replaced just below.
                        var editApartmentDto = new EditApartmentDto
                        {
                            Id = apartment.Id,
                            RowVersion = apartment.RowVersion,
                            Name = apartment.Name,
                            Description = apartment.Description,
                            Size = apartment.Size.GetValueOrDefault(),
                            Price = apartment.Price,
                            ApartmentTypeId = TypeIdOf(apartment),
                            ApartmentFacadeId = FacadeIdOf(apartment),
                            FloorId = floor.Id,
                            Status = Status.Available,
                            ReferencePrice = ProjectDto.ReferencePriceByM2
                        };
                        if (isNewApartment == false)
                        {
                            // Finds the snapshot apartment through the three Id lists, then
                            // overwrites only the fields the page edits, keeping the others from
                            // the snapshot.
                            editApartmentDto = ObjectMapper.Map<EditApartmentDto>(
                                previousBlocs[previousBlocsIds.IndexOf(bloc.Id)]
                                    .Floors[previousFloorsIds.IndexOf(floor.Id)]
                                    .Apartments[previousApartmentsIds.IndexOf(apartment.Id)]);
                            editApartmentDto.Name = apartment.Name;
                            editApartmentDto.Description = apartment.Description;
                            editApartmentDto.Size = apartment.Size.GetValueOrDefault();
                            editApartmentDto.Price = apartment.Price;
                            editApartmentDto.ApartmentTypeId = TypeIdOf(apartment);
                            editApartmentDto.ApartmentFacadeId = FacadeIdOf(apartment);
                            idsOfCurrentApartments.Add(editApartmentDto.Id);

                        }

                        apartments.Add(editApartmentDto);

                        // Save information about apartment modes for later
                        var apartmentDto = ObjectMapper.Map<GetApartmentDto>(editApartmentDto);
                        apartmentDto.ApartmentModes = selectedAppModes.Select(mode => new ApartmentMode
                            {ApartmentId = editApartmentDto.Id, ModeId = mode.Id}).ToList();
                        apartmentsWithModes.Add(apartmentDto);
                    }
                }

                // A new floor in an existing bloc is created now, with its apartments mapped to
                // create DTOs. A new floor in a new bloc goes into floors and is created together
                // with the bloc below.
                if (isNewFloor && isNewBloc == false)
                {
                    await _floorAppService.CreateAsync(
                        ObjectMapper.Map<CreateFloorDto>(new CreateFloorDto
                        {
                            Name = floor.Name,
                            Apartments = ObjectMapper.Map<List<CreateApartmentDto>>(apartments),
                            BlocId = bloc.Id
                        })
                    );
                }
                else
                {
                    var editFloorDto = new EditFloorDto
                    {
                        Name = floor.Name,
                        Apartments = apartments,
                        BlocId = bloc.Id
                    };
                    if (isNewFloor == false)
                    {
                        // An existing floor is mapped from the snapshot so its server fields are
                        // kept. Its name and apartment list come from the page.
                        editFloorDto = ObjectMapper.Map<EditFloorDto>(
                            previousBlocs[previousBlocsIds.IndexOf(bloc.Id)].Floors[
                                previousFloorsIds.IndexOf(floor.Id)]);
                        editFloorDto.Name = floor.Name;
                        editFloorDto.Apartments = apartments;
                        idsOfCurrentFloors.Add(editFloorDto.Id);
                    }

                    floors.Add(editFloorDto);
                }
            }

            // A new bloc is created with its floors mapped to create DTOs, and each floor carries
            // its apartments. Such a bloc never enters blocs or idsOfCurrentBlocs.
            if (isNewBloc)
            {
                await _blocAppService.CreateAsync(
                    ObjectMapper.Map<CreateBlocDto>(new CreateBlocDto
                    {
                        Name = bloc.Name,
                        Floors = ObjectMapper.Map<List<CreateFloorDto>>(floors),
                        ProjectId = ProjectDto.Id
                    })
                );
            }
            else
            {
                var editBlocDto = ObjectMapper.Map<EditBlocDto>(
                    previousBlocs[previousBlocsIds.IndexOf(bloc.Id)]);
                editBlocDto.Name = bloc.Name;
                editBlocDto.Floors = floors;
                blocs.Add(editBlocDto);
                idsOfCurrentBlocs.Add(editBlocDto.Id);
            }
        }

        // A snapshot bloc that was not kept is listed together with its floors, but its apartments
        // are not listed one by one. Inside a kept bloc, a dropped floor is listed with all its
        // apartments, and a kept floor lists only the apartments that were not kept. For example,
        // a kept bloc with floors F1 and F2, where F2 is gone and F1 lost apartment X, yields
        // floors {F2} and apartments F2's plus {X}.
        foreach (var previousBloc in previousBlocs)
        {
            if (idsOfCurrentBlocs.Contains(previousBloc.Id) == false)
            {
                blocsToRemove.Add(previousBloc);
                floorsToRemove.AddRange(previousBloc.Floors);
            }
            else
            {
                foreach (var previousFloorDto in previousBloc.Floors)
                {
                    if (idsOfCurrentFloors.Contains(previousFloorDto.Id) == false)
                    {
                        floorsToRemove.Add(previousFloorDto);
                        apartmentsToRemove.AddRange(previousFloorDto.Apartments);
                    }
                    else
                    {
                        apartmentsToRemove.AddRange(previousFloorDto.Apartments.Where(apartment =>
                            idsOfCurrentApartments.Contains(apartment.Id) == false));
                    }
                }
            }
        }

        return (blocs, blocsToRemove, floorsToRemove, apartmentsToRemove, apartmentsWithModes);
    }

    /// <summary>
    /// Deletes apartments before floors and floors before blocs, so children go before their
    /// parents. Each failed delete is swallowed, so the remaining deletes still run and nothing
    /// reports the failure.
    /// </summary>
    private async Task RemoveTheRemovedEntities(List<GetPremiseDto> localsToRemove, List<GetParkingDto> parkingsToRemove,
        List<GetBlocDto> blocsToRemove, List<GetFloorDto> floorsToRemove, List<GetApartmentDto> apartmentsToRemove)
    {
        foreach (var local in localsToRemove)
        {
            try
            {
                await _premiseAppService.DeleteAsync(local.Id);
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        foreach (var parking in parkingsToRemove)
        {
            try
            {
                await _parkingAppService.DeleteAsync(parking.Id);
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        foreach (var apartment in apartmentsToRemove)
        {
            try
            {
                await _apartmentAppService.DeleteAsync(apartment.Id);
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        foreach (var floor in floorsToRemove)
        {
            try
            {
                await _floorAppService.DeleteAsync(floor.Id);
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        foreach (var bloc in blocsToRemove)
        {
            try
            {
                await _blocAppService.DeleteAsync(bloc.Id);
            }
            catch (Exception)
            {
                // Ignored
            }
        }
    }

    private async Task EditApartmentModesInAllApartments(List<GetApartmentDto> apartments)
    {
        foreach (var apartment in apartments)
        {
            // A null mode list is sent as an empty list.
            var modesIds = apartment.ApartmentModes?.Select(m => m.ModeId).ToList() ?? [];
            await _apartmentAppService.UpdateApartmentModesAsync(apartment.Id, modesIds);
        }
    }

    #endregion

    /// <summary>
    /// Lets the pages open the shared confirm slider with their own callbacks and message,
    /// replacing any slider already open. The callbacks' tasks are not awaited, so the overlay
    /// closes as soon as an action starts.
    /// </summary>
    public void ShowConfirmStatusChangeHelper(Func<Task>? confirmAction, Func<Task>? cancelAction,
        string localizedMessage)
    {
        ConfirmSliderVm = new ConfirmSliderViewModel(
            () =>
            {
                confirmAction?.Invoke();
                IsOpenConfirmView = false;
                return Task.CompletedTask;
            },
            () =>
            {
                cancelAction?.Invoke();
                IsOpenConfirmView = false;
                return Task.CompletedTask;
            },
            localizedMessage);

        IsOpenConfirmView = true;
    }

    #region Private Helpers 

    /// <summary>
    /// Runs the actions one at a time, in list order. An exception stops the remaining actions and
    /// propagates to SaveProject's catch.
    /// </summary>
    private async Task CompletePendingActions(List<Func<Task>> pendingActions)
    {
        foreach (var action in pendingActions)
        {
            await action();
        }

        // The statistics event fires only in edit mode and only when at least one action ran.
        if (pendingActions.Count > 0 && IsEditMode) // Only when the data has been updated
        {
            StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(ProjectDto.Id, null));
        }
    }

    /// <summary>
    /// Counts come from the create DTO tree. For example, two blocs with three floors each and four
    /// apartments per floor give BlocCount 2, FloorCount 6 and ApartmentCount 24. The create path
    /// builds every child as Available, so each available count starts equal to its total. The
    /// payment and sale figures are copied from projectDto.ProjectStats when it is present, and are
    /// otherwise 0.
    /// </summary>
    private static ProjectStatsDto CalculateStatistics(CreateProjectDto projectDto)
    {
        return new ProjectStatsDto
        {
            ApartmentCount = projectDto.Blocs
                .SelectMany(b => b.Floors)
                .SelectMany(f => f.Apartments)
                .Count(),
            ParkingCount = projectDto.Parkings
                .Count,
            AvailableParkingCount = projectDto.Parkings
                .Count(x => x.Status == Status.Available),
            PremiseCount = projectDto.Premises
                .Count,
            AvailablePremiseCount = projectDto.Premises
                .Count(x => x.Status == Status.Available),
            PrograssBar = projectDto.ProjectStats?.PrograssBar ?? 0,
            TotalPayment = projectDto.ProjectStats?.TotalPayment ?? 0,
            TotalPrice = projectDto.Blocs
                .SelectMany(x => x.Floors)
                .SelectMany(x => x.Apartments)
                .Select(x => x.Amount)
                .Sum(),
            TotalSize = projectDto.Blocs
                .SelectMany(x => x.Floors)
                .SelectMany(x => x.Apartments)
                .Select(x => x.Size)
                .Sum(),
            AvailableApartmentCount = projectDto.Blocs
                .SelectMany(x => x.Floors)
                .SelectMany(x => x.Apartments)
                .Count(x => x.Status == Status.Available),
            BlocCount = projectDto.Blocs.Count,
            FloorCount = projectDto.Blocs
                .SelectMany(b => b.Floors)
                .Count(),
            PaymentByClient = projectDto.ProjectStats?.PaymentByClient ?? 0,
            PaymentBySupplier = projectDto.ProjectStats?.PaymentBySupplier ?? 0,
            ReserveApartmentCount = projectDto.ProjectStats?.ReserveApartmentCount ?? 0,
            SoldApartmentCount = projectDto.ProjectStats?.SoldApartmentCount ?? 0,
        };
    }

    #endregion
}
