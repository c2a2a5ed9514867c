/*
 * Input for editing a schedule entry: the inherited Id identifies the row, and AutoMapper copies
 * the same fields as the create input onto ScheduleApartment.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Clients;

namespace cytaVex.Projects.ScheduleAppartments.Dtos
{
    [AutoMapTo(typeof(ScheduleApartment))]
    public class EditScheduleApartmentDto : EntityDto<Guid>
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
