/*
 * Shows one appointment and lets the user move its status. The constructor stores the services and
 * builds the status command; OnLoadAsync then sets permission and visibility flags and fills the
 * agent and unit names from the user and unit services. SetStatusAsync sends the new status to the
 * agenda service, copies the returned status into the model and publishes it through AgendaEvents.
 * The Can* and HasStatusError properties are computed, so every change they depend on must be
 * followed by a manual property-changed notification.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Agenda.Models;
using CytaVex.Modules.Agenda.Services;
using CytaVex.Agenda;
using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Parkings;
using CytaVex.Users;
using CytaVex.Users.Dto;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Enums;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Agenda.ViewModels;

public class AgendaViewModel : LazyLoadedViewModelBase
{
    private readonly IUserAppService _userAppService;
    private readonly IApartmentAppService _apartmentAppService;
    private readonly IPremiseAppService _premiseAppService;
    private readonly IParkingAppService _parkingAppService;
    private readonly IAgendaAppService _agendas;
    
    [Reactive] public AgendaModel Agenda { get; set; }
    
    public AgendaViewModel(IUserAppService userAppService,
        IApartmentAppService apartmentAppService,
        IPremiseAppService premiseAppService,
        IParkingAppService parkingAppService,
        IAgendaAppService agendas,
        AgendaModel agenda)
    {
        StatusError = string.Empty;
        _userAppService = userAppService;
        _apartmentAppService = apartmentAppService;
        _premiseAppService = premiseAppService;
        _parkingAppService = parkingAppService;
        _agendas = agendas;
        Agenda = agenda;
        SetStatusCommand = ReactiveCommand.CreateFromTask<object?>(SetStatusAsync);
        BeginLoading();
    }

    /// <summary>
    /// Fills what the model does not carry: who planned it and the unit it concerns; then which
    /// parts show and whether this user may move its status.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        // Read once per load; every Can* flag below is false until this is set.
        CanChangeStatus = PermissionConverter.CheckPermission("Permissions.Agendas.Agendas.Update");
        IsProjectVisible = HasCarrier;
        IsClientVisible = Agenda.Client != null;
        IsEntityVisible = Agenda.EntityId != null;
        try
        {
            // Fetches all users and scans them by id; an unknown creator leaves AgentName null.
            if (Agenda.CreatorUserId is { } creatorId)
                Agenda.AgentName = (await _userAppService.GetAllUsers()).FirstOrDefault(u => u.Id == creatorId)?.FullName;
            // Any unit type outside the three handled cases gets a null name; a failed lookup
            // jumps to the catch, which shows the message but does not stop the availability
            // refresh below.
            if (Agenda.EntityId is { } entityId)
                Agenda.EntityName = Agenda.EntityType switch
                {
                    ProjectEntityType.Apartment => (await _apartmentAppService.GetAsync(entityId)).Name,
                    ProjectEntityType.Local => (await _premiseAppService.GetAsync(entityId)).Name,
                    ProjectEntityType.Parking => (await _parkingAppService.GetAsync(entityId)).Name,
                    _ => null
                };
        }
        catch (Exception e)
        {
            DisplayError(e.Message);
        }
        // Outside the try so the buttons still reflect the permission just read, even when a name
        // lookup failed.
        RaiseStatusAvailability();
    }

    [Reactive] public bool IsProjectVisible { get; set; }
    [Reactive] public bool IsClientVisible { get; set; }
    [Reactive] public bool IsEntityVisible { get; set; }

    /// <summary>Whether the appointment carries a title at all.</summary>
    public bool HasTitle => !string.IsNullOrWhiteSpace(Agenda.Title);

    /// <summary>Whether the appointment has a free-text location.</summary>
    public bool HasLocation => !string.IsNullOrWhiteSpace(Agenda.Location);

    /// <summary>Whether the appointment involves a carrier.</summary>
    public bool HasCarrier => !string.IsNullOrWhiteSpace(Agenda.CarrierText);

    /// <summary>Whether a reminder is planned for this appointment.</summary>
    public bool HasReminder => Agenda.ReminderMinutes is > 0;

    /// <summary>
    /// The reminder rendered as localized text, so the screen never shows a
    /// raw number of minutes.
    /// </summary>
    public string ReminderText =>
        Agenda.ReminderMinutes is null ? string.Empty :
        LanguageLocalizer.Instance[CytaVex.Modules.Agenda.Models.ReminderLeadExtensions.FromMinutes(Agenda.ReminderMinutes).ToString()];

    [Reactive] public bool CanChangeStatus { get; set; }
    public Boolean CanConfirm => CanChangeStatus && Agenda.Status == AgendaStatus.Proposal;
    /// <summary>
    /// Evaluated against the clock at read time: an appointment beginning at 14:00 reads false at
    /// 13:59 and true from 14:00, but the view only sees the change when this property is raised
    /// again.
    /// </summary>
    public Boolean CanClose => CanChangeStatus && !Agenda.IsClosed
                                          && Agenda.BeginTime <= DateTime.Now;
    public Boolean CanCancel => CanChangeStatus && (Agenda.Status == AgendaStatus.Proposal
                                            || Agenda.Status == AgendaStatus.Confirmed);
    public Boolean CanReopen => CanChangeStatus && Agenda.Status == AgendaStatus.Cancelled;

    [Reactive] public string StatusError { get; set; }
    /// <summary>
    /// Computed, so SetStatusAsync raises it by hand each time StatusError changes.
    /// </summary>
    public bool HasStatusError => !string.IsNullOrWhiteSpace(StatusError);

    public ReactiveCommand<object?, Unit> SetStatusCommand { get; }

    /// <summary>
    /// Moves the appointment to the requested status and publishes the outcome;
    /// a failure is shown as a localized status error.
    /// </summary>
    private async Task SetStatusAsync(object? parameter)
    {
        // Expects a status name such as "Confirmed"; an unparsable or null parameter does nothing,
        // and a numeric string also parses.
        if (!Enum.TryParse(parameter?.ToString(), out AgendaStatus status)) return;

        StatusError = string.Empty;
        this.RaisePropertyChanged(nameof(HasStatusError));
        try
        {
            var dto = await _agendas.SetStatusAsync(Agenda.Id, status);
            // Uses the status the service returned, not the one requested.
            Agenda.RefreshStatus(dto.Status);
            // Cancelled publishes a cancellation, Proposal publishes nothing, other statuses
            // publish an outcome; appointments without a client publish nothing, and bus failures
            // are only logged.
            AgendaEvents.PublishOutcome(dto);
            // The new status changes which actions apply, so the computed flags are raised again.
            RaiseStatusAvailability();
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            StatusError = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasStatusError));
        }
    }

    private void RaiseStatusAvailability()
    {
        this.RaisePropertyChanged(nameof(CanConfirm));
        this.RaisePropertyChanged(nameof(CanClose));
        this.RaisePropertyChanged(nameof(CanCancel));
        this.RaisePropertyChanged(nameof(CanReopen));
    }
    /// <summary>
    /// The getter builds a new command on every read.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // Closes the sliding panel that holds this view model.
        SlidingContentService.Instance.CloseSlidingContent(this);
    });
}
