/*
 * Input for creating an apartment payment schedule entry; AutoMapper copies matching properties
 * onto a new ScheduleApartment.
 */
using System;
using Abp.AutoMapper;
using Abp.Application.Services.Dto;

using cytaVex.Clients;
using cytaVex.Clients.Dtos;


namespace cytaVex.Projects.ScheduleAppartments.Dtos
{
    [AutoMapTo(typeof(ScheduleApartment))]
    public class CreateScheduleApartmentDto : EntityDto<Guid>
    {

        public Guid ClientId { get; set; }
        public virtual Client Client { get; set; }
        public Guid AppartmentId { get; set; }
        public virtual Apartment Apartment{ get; set; }
       public DateTime ScheduleDate { get; set; }
       /// <summary>
       /// Both are nullable, so an entry may carry an amount, a percentage, either or neither.
       /// </summary>
       public decimal? Amount { get; set; }
       public decimal? Percentage { get; set; }
       public bool IsPaid { get; set; } 
       public bool IsLatestSchedule { get; set; } 
        
    }
}
