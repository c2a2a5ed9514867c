/*
 * A full schedule entry with audit fields inherited from FullAuditedEntityDto, mapped onto
 * ScheduleApartment by AutoMapper. Unlike the create and edit inputs, the client and apartment
 * links are optional here, while Amount and Percentage are required. It also adds the apartment
 * total, payment status and type, and a cheque reference.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.Runtime.Validation;
using cytaVex.Clients;
using cytaVex.Enums;


namespace cytaVex.Projects.ScheduleAppartments.Dtos
{
    [AutoMapTo(typeof(ScheduleApartment))]
    public class ScheduleApartmentDto : FullAuditedEntityDto<Guid>
    {
        public  Guid? ClientId { get; set; }
        public virtual Client? Client { get; set; }
        public  Guid? AppartmentId { get; set; }
        public virtual Apartment? Apartment { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public decimal TotalAmountOfAppartment { get; set; }
        public double Percentage { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public PaymentType PaymentType { get; set; }
        public bool IsLatestSchedule { get; set; }
        [NotMapped]
        public bool IsCreate { get; set; }
        public string? ChequeReference { get; set; }
       
    }
}
