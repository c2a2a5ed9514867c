/*
 * Describes one schedule entry linking a client and an apartment. It has a date, an optional
 * amount and percentage, and paid and latest flags that default to false.
 */
using CytaVex.Clients;
using CytaVex.Domain;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

public class GetScheduleApartmentDto : FullAuditedEntityDto<Guid>
{
    public Guid ClientId { get; set; }

    public virtual Client Client { get; set; }

    public Guid AppartmentId { get; set; }

    public virtual Apartment Apartment { get; set; }

    public DateTime ScheduleDate { get; set; }

    public decimal? Amount { get; set; }

    public decimal? Percentage { get; set; }

    public bool IsPaid { get; set; } = false;

    public bool IsLatestSchedule { get; set; } = false;
}
