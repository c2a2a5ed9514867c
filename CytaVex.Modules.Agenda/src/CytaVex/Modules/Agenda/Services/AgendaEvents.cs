using CytaVex.Agenda;
using CytaVex.Agendas.Dtos;
using CytaVex.Modularity;

namespace CytaVex.Modules.Agenda.Services;

/// <summary>
/// Module-side publishing of the agenda's lifecycle onto the event bus.
/// Publishing is best-effort: a bus failure must never break the appointment
/// operation itself.
/// </summary>
public static class AgendaEvents
{
    /// <summary>The bus; when unset it is resolved from the service provider.</summary>
    public static IModuleEventBus? Bus { get; set; }

    public static void PublishScheduled(AgendaDto agenda) =>
        Publish(agenda.ClientId, new AppointmentScheduledEvent(
            agenda.Id, agenda.ClientId, agenda.BeginTime, TitleOf(agenda)));

    public static void PublishUpdated(AgendaDto agenda, bool rescheduled) =>
        Publish(agenda.ClientId, new AppointmentUpdatedEvent(
            agenda.Id, agenda.ClientId, agenda.BeginTime, TitleOf(agenda), rescheduled));

    public static void PublishCancelled(Guid id, Guid? clientId, DateTime beginTime, string title) =>
        Publish(clientId, new AppointmentCancelledEvent(id, clientId, beginTime, title));

    /// <summary>
    /// A cancellation publishes a cancelled event, a proposal publishes nothing,
    /// and any other status publishes an outcome event.
    /// </summary>
    public static void PublishOutcome(AgendaDto agenda)
    {
        if (agenda.Status == AgendaStatus.Cancelled)
        {
            PublishCancelled(agenda.Id, agenda.ClientId, agenda.BeginTime, TitleOf(agenda));
            return;
        }
        if (agenda.Status == AgendaStatus.Proposal) return;

        Publish(agenda.ClientId, new AppointmentOutcomeEvent(
            agenda.Id, agenda.ClientId, agenda.BeginTime,
            TitleOf(agenda), agenda.Status.ToString()));
    }

    /// <summary>
    /// Falls back to the description when the title is blank, then to an empty string, so events
    /// never carry a null title.
    /// </summary>
    private static string TitleOf(AgendaDto agenda) =>
        string.IsNullOrWhiteSpace(agenda.Title) ? agenda.Description ?? string.Empty : agenda.Title;

    /// <summary>
    /// Appointments without a client publish nothing at all, for every event kind.
    /// </summary>
    private static void Publish<TEvent>(Guid? clientId, TEvent evt)
    {
        if (clientId is null) return;
        // An explicitly set Bus wins over the service provider; resolution happens inside the try,
        // so a missing registration is logged rather than thrown.
        try { (Bus ?? Apps.MVVM.Services.Application.ApplicationServiceProvider
            .ResolveService<IModuleEventBus>()).Publish(evt); }
        catch (Exception ex)
        { Apps.MVVM.Services.Logging.AppLog.Error(ex, "Could not publish {Event}",
                                                  typeof(TEvent).Name); }
    }
}
