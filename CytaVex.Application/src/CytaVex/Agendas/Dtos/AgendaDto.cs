/*
 * Carries an agenda entry between the entity and callers: its time span, status, reminder data,
 * project and client ids with their loaded DTOs, and a carrier reference that AgendaMapProfile
 * turns into the entity's carrier.
 */
using CytaVex.Agenda;
using CytaVex.Carriers;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects.Dtos;

namespace CytaVex.Agendas.Dtos;

public class AgendaDto : FullAuditedEntityDto<Guid>
{
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public string? Title { get; set; }
    public string? Location { get; set; }
    public AgendaStatus Status { get; set; }
    public int? ReminderMinutes { get; set; }
    public DateTime? ReminderSentAt { get; set; }
    public string? CarrierName { get; set; }
    public string? Description { get; set; }
    public AgendaType AgendaType { get; set; }
    public Guid? ProjectId { get; set; }

    /// <summary>
    /// When set, this wins in EffectiveCarrier. When it is null and ProjectId holds an id,
    /// EffectiveCarrier is a "promotion" reference to that id, and with both null EffectiveCarrier
    /// is null.
    /// </summary>
    public CarrierRef? Carrier { get; set; }

    /// <summary>
    /// <see cref="Carrier"/>, ou à défaut le lien « promotion » porté par <c>ProjectId</c>.
    /// </summary>
    public CarrierRef? EffectiveCarrier =>
        Carrier ?? (ProjectId is { } id ? new CarrierRef("promotion", id) : null);

    public GetProjectDto? Project { get; set; }

    public Guid? ClientId { get; set; }
    public GetClientDto? Client { get; set; }

    public ProjectEntityType? EntityType { get; set; }
    public Guid? EntityId { get; set; }
}
