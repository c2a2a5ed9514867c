using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Carriers;
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Enums;
using CytaVex.Projects;

namespace CytaVex.Agenda;

/// <summary>
/// One appointment of the agenda: a time range, its kind and status, the client and project it
/// concerns, and the carrier (promotion, site, listing...) it is filed under.
/// </summary>
[Table("Agenda", Schema = "agendas")]
public class Agenda : CompanyEntityBase<Guid>
{
    public string Title { get; set; }
    public string Description { get; set; }
    public string Location { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public AgendaType AgendaType { get; set; }
    public AgendaStatus Status { get; set; }

    /// <summary>Minutes before BeginTime when the reminder is due; null means no reminder.</summary>
    public int? ReminderMinutes { get; set; }
    public DateTime? ReminderSentAt { get; set; }

    public Guid? ClientId { get; set; }
    public virtual Client Client { get; set; }

    public Guid? ProjectId { get; set; }
    public virtual Project Project { get; set; }

    /// <summary>The unit the appointment is about, and its kind.</summary>
    public Guid? EntityId { get; set; }
    public ProjectEntityType EntityType { get; set; }

    public string CarrierType { get; set; }
    public Guid? CarrierId { get; set; }

    /// <summary>Name of the carrier kept when the carrier itself is gone.</summary>
    public string CarrierName { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
    }
}
