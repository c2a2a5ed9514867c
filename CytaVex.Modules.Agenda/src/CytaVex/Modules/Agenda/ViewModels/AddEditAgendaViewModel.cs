/*
 * The constructor copies an existing AgendaDto, or defaults when there is none, into reactive form
 * properties, sets up subscriptions and starts a first client search. A change of type re-raises
 * the computed rules that decide whether the client, project, unit and description are shown and
 * required. A change of carrier or unit kind reloads the unit lists, and a version counter drops
 * loads that have been overtaken. SaveAsync validates, writes the form back into the edited DTO or
 * a new one, waits for any client search in flight, creates or updates through IAgendaAppService,
 * publishes an AgendaEvents notice and closes the panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Agenda;
using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using CytaVex.Carriers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Enums;
using CytaVex.Modules.Agenda.Models;
using CytaVex.Modules.Agenda.Services;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Agenda.ViewModels;

/// <summary>
/// The sliding editor that adds an appointment, or edits the one it is given: date, time and
/// duration, type, reminder, and what the type asks for (a client, a project and one of its units,
/// or a description).
/// </summary>
public class AddEditAgendaViewModel : ViewModelBase, IClientAdderViewModel
{
    private readonly IAgendaAppService _agendas;
    private readonly IClientAppService _clients;
    private readonly IApartmentAppService _apartments;
    private readonly IPremiseAppService _premises;
    private readonly IParkingAppService _parkings;
    /// <summary>
    /// Null in add mode. When set, this same instance is filled in and sent on save, so the
    /// caller's DTO changes even if the save then fails.
    /// </summary>
    private readonly AgendaDto? _editing;
    /// <summary>The latest client search; a save waits for it, as both use the same database context.</summary>
    private Task _searching = Task.CompletedTask;
    /// <summary>
    /// Raised by every unit load; a load that finds the counter has moved on after its await leaves
    /// the lists alone.
    /// </summary>
    private int _unitsVersion;

    /// <summary>
    /// Passing null! puts the editor in add mode, with _editing null.
    /// </summary>
    public AddEditAgendaViewModel(IAgendaAppService agendas, IClientAppService clients,
        IApartmentAppService apartments, IPremiseAppService premises, IParkingAppService parkings)
        : this(agendas, clients, apartments, premises, parkings, null!)
    {
    }

    public AddEditAgendaViewModel(IAgendaAppService agendas, IClientAppService clients,
        IApartmentAppService apartments, IPremiseAppService premises, IParkingAppService parkings,
        AgendaDto agenda)
    {
        _agendas = agendas;
        _clients = clients;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _editing = agenda;

        // Distinct drops repeated values that Enum.GetValues returns for members sharing the same
        // underlying value.
        AgendaTypes = Enum.GetValues<AgendaType>().Distinct().ToList();
        ReminderLeads = Enum.GetValues<ReminderLead>().ToList();
        ProjectEntityTypes = new List<ProjectEntityType> { ProjectEntityType.Apartment, ProjectEntityType.Local, ProjectEntityType.Parking };

        // Without an appointment, the start is the next full hour today, capped at 23:00. At 14:35
        // it gives 15:00; at 23:10 it still gives 23:00.
        var begin = agenda?.BeginTime ?? DateTime.Today.AddHours(Math.Min(DateTime.Now.Hour + 1, 23));
        AgendaDate = begin.Date;
        AgendaTime = begin.TimeOfDay;
        // The duration defaults to one hour; when editing it is the stored end minus the stored
        // begin.
        Duration = agenda == null ? TimeSpan.FromHours(1) : agenda.EndTime - agenda.BeginTime;
        Title = agenda?.Title;
        Location = agenda?.Location;
        Description = agenda?.Description;
        Reminder = ReminderLeadExtensions.FromMinutes(agenda?.ReminderMinutes);
        SelectedAgendaType = agenda?.AgendaType;
        SelectedCarrier = agenda?.EffectiveCarrier;
        SelectedClient = agenda?.Client;
        // These values are set before the subscriptions below, and WhenAnyValue emits the current
        // value on subscribe, so an edited appointment's units load straight away.
        SelectedProjectEntity = agenda?.EntityType;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent(this));
        SelectClientCommand = ReactiveCommand.Create<GetClientDto>(client =>
        {
            SelectedClient = client;
            IsClientPopupOpen = false;
        });

        this.WhenAnyValue(x => x.SelectedAgendaType).Subscribe(_ => RaiseTypeRules());
        this.WhenAnyValue(x => x.SelectedClient)
            .Subscribe(c => IsThereSelectedClient = c != null);
        // Skip(1) drops the initial value, because the constructor starts its own search at the
        // end. The throttle keeps only the last text once typing has paused for 300 ms. Each
        // search is stored in _searching so that a save waits for the latest one.
        this.WhenAnyValue(x => x.SearchClientText).Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(300)).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text => { _searching = SearchClientsAsync(); });
        this.WhenAnyValue(x => x.SelectedCarrier, x => x.SelectedProjectEntity)
            .Subscribe(pair => { _ = LoadUnitsAsync(); });
        // The main window stays frozen for as long as the quick-add client view is open.
        this.WhenAnyValue(x => x.IsOpenAddClientView).Subscribe(open => IsFreezeMainWindow = open);

        _searching = SearchClientsAsync();
    }

    public string PageName => _editing == null ? "AddAgenda" : "EditAgenda";

    [Reactive] public string? Title { get; set; }
    [Reactive] public DateTime? AgendaDate { get; set; }
    [Reactive] public TimeSpan? AgendaTime { get; set; }
    [Reactive] public TimeSpan? Duration { get; set; }
    [Reactive] public string? Location { get; set; }
    [Reactive] public string? Description { get; set; }

    public List<ReminderLead> ReminderLeads { get; }
    [Reactive] public ReminderLead Reminder { get; set; }

    public List<AgendaType> AgendaTypes { get; }
    [Reactive] public AgendaType? SelectedAgendaType { get; set; }

    [Reactive] public CarrierRef? SelectedCarrier { get; set; }

    public List<ProjectEntityType> ProjectEntityTypes { get; }
    [Reactive] public ProjectEntityType? SelectedProjectEntity { get; set; }
    [Reactive] public List<GetApartmentDto> Apartments { get; set; } = new();
    [Reactive] public GetApartmentDto? SelectedApartment { get; set; }
    [Reactive] public List<GetPremiseDto> Locals { get; set; } = new();
    [Reactive] public GetPremiseDto? SelectedLocal { get; set; }
    [Reactive] public List<GetParkingDto> Parkings { get; set; } = new();
    [Reactive] public GetParkingDto? SelectedParking { get; set; }

    [Reactive] public GetClientDto? SelectedClient { get; set; }
    [Reactive] public bool IsThereSelectedClient { get; set; }
    [Reactive] public bool IsClientPopupOpen { get; set; }
    [Reactive] public string? SearchClientText { get; set; }
    [Reactive] public bool IsClientSearching { get; set; }
    [Reactive] public ObservableCollection<GetClientDto> SearchedClients { get; set; } = new();

    [Reactive] public object? AddClientVm { get; set; }
    [Reactive] public bool IsOpenAddClientView { get; set; }
    [Reactive] public bool IsFreezeMainWindow { get; set; }

    /// <summary>Appointments with a person: a client is asked for.</summary>
    public bool IsShowClientSelection => SelectedAgendaType is AgendaType.MeetingAppointment or AgendaType.VisitProject
        or AgendaType.DeskVisit or AgendaType.FollowUp or AgendaType.Payment or AgendaType.SAV;

    /// <summary>Appointments on a site: the project (carrier) is asked for.</summary>
    public bool IsShowProjectSelection => SelectedAgendaType is AgendaType.VisitProject or AgendaType.SAV or AgendaType.Technical;

    /// <summary>After-sales visits name the unit concerned.</summary>
    public bool IsShowEntitySelection => SelectedAgendaType is AgendaType.SAV;

    /// <summary>An appointment of no given type says what it is about.</summary>
    public bool IsDescriptionMandatory => SelectedAgendaType is AgendaType.Other;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<GetClientDto, Unit> SelectClientCommand { get; }

    /// <summary>
    /// Because the property is expression-bodied, each read builds a new command. The quick-add
    /// view model is created from the resolved factory and receives this view model.
    /// </summary>
    public ReactiveCommand<Unit, Unit> OpenAddClientViewCommand => ReactiveCommand.Create(() =>
    {
        AddClientVm = ApplicationServiceProvider.ResolveService<IClientQuickAddFactory>().Create(this);
        IsClientPopupOpen = false;
        IsOpenAddClientView = true;
    });

    /// <summary>
    /// Fetches the new client by its id and makes it the selected client.
    /// </summary>
    public async Task OnClientCreatedAsync(Guid clientId)
    {
        SelectedClient = await _clients.GetAsync(clientId);
    }

    public async Task CloseAddClientView()
    {
        IsOpenAddClientView = false;
        // Runs the search again and stores the task, so a save started meanwhile still waits for
        // it.
        await (_searching = SearchClientsAsync());
    }

    private void RaiseTypeRules()
    {
        this.RaisePropertyChanged(nameof(IsShowClientSelection));
        this.RaisePropertyChanged(nameof(IsShowProjectSelection));
        this.RaisePropertyChanged(nameof(IsShowEntitySelection));
        this.RaisePropertyChanged(nameof(IsDescriptionMandatory));
    }

    private async Task SearchClientsAsync()
    {
        IsClientSearching = true;
        try
        {
            // Blank or whitespace-only text searches with an empty string. Both branches ask for
            // at most 20 clients.
            var found = string.IsNullOrWhiteSpace(SearchClientText)
                ? await _clients.GetClientsBySearchAsync(string.Empty, 20)
                : await _clients.GetClientsBySearchAsync(SearchClientText!, 20);
            // The collection is replaced rather than changed in place, so the whole result list is
            // swapped at once.
            SearchedClients = new ObservableCollection<GetClientDto>(found);
        }
        catch (Exception e)
        {
            // A failed search is reported through DisplayError and not rethrown, so awaiting
            // _searching in SaveAsync does not throw.
            DisplayError(e.Message);
        }
        finally
        {
            IsClientSearching = false;
        }
    }

    private async Task LoadUnitsAsync()
    {
        // A load overtaken by another project or unit kind's load leaves the lists to it.
        var version = ++_unitsVersion;
        // Without a project id or a unit kind the method returns. The counter has already moved,
        // so any load still in flight is discarded and the lists keep what they had.
        if (SelectedCarrier?.PromotionId is not { } projectId || SelectedProjectEntity == null) return;
        try
        {
            switch (SelectedProjectEntity)
            {
                case ProjectEntityType.Apartment:
                    // Fetches one page of at most 1000 apartments, then keeps only those whose
                    // ProjectId matches.
                    var apartments = (await _apartments.GetAllAsync(new PagedApartmentResultRequestDto { MaxResultCount = 1000 }))
                        .Items.Where(a => a.ProjectId == projectId).ToList();
                    // The counter is checked after each await: if another load started in the
                    // meantime, this result is dropped.
                    if (version != _unitsVersion) return;
                    Apartments = apartments;
                    // Reselects the edited unit by id. In add mode _editing is null, nothing
                    // matches, and the selection is cleared.
                    SelectedApartment = Apartments.FirstOrDefault(a => a.Id == _editing?.EntityId);
                    break;
                case ProjectEntityType.Local:
                    var locals = await _premises.GetLocalByProjectId(projectId);
                    if (version != _unitsVersion) return;
                    Locals = locals;
                    SelectedLocal = Locals.FirstOrDefault(a => a.Id == _editing?.EntityId);
                    break;
                case ProjectEntityType.Parking:
                    var parkings = await _parkings.GetParkingByProjectIdAsync(projectId);
                    if (version != _unitsVersion) return;
                    Parkings = parkings;
                    SelectedParking = Parkings.FirstOrDefault(a => a.Id == _editing?.EntityId);
                    break;
            }
        }
        catch (Exception e)
        {
            DisplayError(e.Message);
        }
    }

    /// <summary>The key of the first rule the form breaks, or null when it can be saved.</summary>
    public string? Validate()
    {
        if (AgendaDate == null || AgendaTime == null) return "AgendaDateRequired";
        // A null duration fails, and so does a duration of zero or fewer minutes.
        if (Duration is not { TotalMinutes: > 0 }) return "AgendaDurationRequired";
        if (SelectedAgendaType == null) return "AgendaTypeRequired";
        if (IsShowClientSelection && SelectedClient == null) return "AgendaClientRequired";
        if (IsShowProjectSelection && SelectedCarrier == null) return "AgendaCarrierRequired";
        if (IsShowEntitySelection && SelectedEntityId() == null) return "AgendaUnitRequired";
        if (IsDescriptionMandatory && string.IsNullOrWhiteSpace(Description)) return "AgendaDescriptionRequired";
        return null;
    }

    /// <summary>
    /// Only the list of the current unit kind counts; selections left in the other lists are
    /// ignored.
    /// </summary>
    private Guid? SelectedEntityId() => SelectedProjectEntity switch
    {
        ProjectEntityType.Apartment => SelectedApartment?.Id,
        ProjectEntityType.Local => SelectedLocal?.Id,
        ProjectEntityType.Parking => SelectedParking?.Id,
        _ => null
    };

    private async Task SaveAsync()
    {
        // Any earlier error is hidden before validating, so only the result of this attempt is
        // shown.
        IsShowSaveError = false;
        var error = Validate();
        if (error != null)
        {
            SaveErrorText = LanguageLocalizer.Instance[error];
            IsShowSaveError = true;
            return;
        }

        // The day and the time of day are combined: the chosen day at 09:30 with a 90-minute
        // duration ends at 11:00 that day.
        var begin = AgendaDate!.Value.Date + AgendaTime!.Value;
        // A new appointment gets a fresh Guid and the Pending status; an edit reuses the given DTO
        // with its id and status.
        var dto = _editing ?? new AgendaDto { Id = Guid.NewGuid(), Status = AgendaStatus.Pending };
        // Captured before it is overwritten, so the update notice can report whether the start
        // moved.
        var previousBegin = dto.BeginTime;
        dto.BeginTime = begin;
        dto.EndTime = begin + Duration!.Value;
        dto.Title = Title;
        dto.Location = Location;
        dto.Description = Description;
        dto.AgendaType = SelectedAgendaType!.Value;
        dto.ReminderMinutes = Reminder.ToMinutes();
        // Fields the chosen type does not ask for are cleared, so selections made under a type
        // chosen earlier are not saved.
        dto.ClientId = IsShowClientSelection ? SelectedClient?.Id : null;
        dto.Carrier = IsShowProjectSelection ? SelectedCarrier : null;
        dto.ProjectId = IsShowProjectSelection ? SelectedCarrier?.PromotionId : null;
        dto.EntityType = IsShowEntitySelection ? SelectedProjectEntity : null;
        dto.EntityId = IsShowEntitySelection ? SelectedEntityId() : null;

        IsBusyButton = true;
        try
        {
            // The search task never faults, because SearchClientsAsync catches its own errors.
            await _searching;
            if (_editing == null)
            {
                var created = await _agendas.CreateAsync(dto);
                AgendaEvents.PublishScheduled(created);
            }
            else
            {
                await _agendas.UpdateAsync(dto);
                // The second argument is true only when the start time changed.
                AgendaEvents.PublishUpdated(dto, previousBegin != dto.BeginTime);
            }
            IsSuccess = true;
            // The panel closes only on success; when the save fails it stays open with the error
            // shown.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception e)
        {
            // The exception message is used as the localizer key for the error text.
            SaveErrorText = LanguageLocalizer.Instance[e.Message];
            IsShowSaveError = true;
        }
        finally
        {
            IsBusyButton = false;
        }
    }
}
