/*
 * Read model for one payment schedule entry, with audit fields from FullAuditedEntityDto. It ties
 * a client and an apartment to a date, an amount or percentage, and two flags.
 */
using Abp.Application.Services.Dto;
using cytaVex.Clients;
using System;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Dtos
{
    public class GetScheduleApartmentDto : FullAuditedEntityDto<Guid>
    {
        public Guid ClientId { get; set; }
        public virtual Client Client { get; set; }
        public Guid AppartmentId { get; set; }
        public virtual Apartment Apartment { get; set; }
        public DateTime ScheduleDate { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Percentage { get; set; }
        public bool IsPaid { get; set; }
        public bool IsLatestSchedule { get; set; }
    }
}
