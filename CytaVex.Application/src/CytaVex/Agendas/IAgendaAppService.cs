/*
 * Contract for agenda appointments: reads by id, paged listing and date-range lookup, create,
 * update and delete, and status changes. It also covers reminders, unlinking appointments from a
 * carrier, and an outcome report over a period. Reminders read through GetDueRemindersAsync for a
 * given instant can then be marked sent, by id, with MarkRemindersSentAsync and a send timestamp.
 */
using CytaVex.Agenda;
using CytaVex.Agendas.Dtos;
using CytaVex.Domain;

namespace CytaVex.Agendas;

/// <summary>Rendez-vous de l'agenda, rappels et bilan des rendez-vous.</summary>
public interface IAgendaAppService
{
    Task<AgendaDto> GetAsync(Guid id);

    Task<PagedResultDto<AgendaDto>> GetAllAsync(PagedInputDto input);

    Task<AgendaDto> CreateAsync(AgendaDto input);

    Task UpdateAsync(AgendaDto input);

    Task DeleteAsync(Guid id);

    Task<List<AgendaDto>> GetAgendasByDateRange(DateTime beginTime, DateTime endTime);

    Task<AgendaDto> GetAgendaById(Guid id);

    Task<AgendaDto> SetStatusAsync(Guid id, AgendaStatus status);

    /// <summary>Rappels échus à l'instant donné.</summary>
    Task<List<DueReminderDto>> GetDueRemindersAsync(DateTime now);

    Task MarkRemindersSentAsync(IReadOnlyCollection<Guid> ids, DateTime sentAt);

    /// <summary>Détache les rendez-vous d'un porteur.</summary>
    Task<int> UnlinkCarrierAsync(Guid carrierId, string carrierName);

    Task<AppointmentOutcomeReportDto> GetOutcomeReportAsync(DateTime from, DateTime to);
}
