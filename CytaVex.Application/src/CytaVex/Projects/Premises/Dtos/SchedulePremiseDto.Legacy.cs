/*
 * Carries one scheduled payment for a premise. AutoMapAttribute maps it both ways with the
 * SchedulePremise entity, so it serves for reading and for writing.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Clients;
using cytaVex.Enums;
using System;

namespace cytaVex.Projects.Premises.Dtos
{
    [AutoMapAttribute(typeof(SchedulePremise))]
    public class SchedulePremiseDto : EntityDto<Guid>
    {
        /// <summary>
        /// ClientId and PremiseId are nullable, so a schedule row can exist without a linked client
        /// or premise.
        /// </summary>
        public Guid? ClientId { get; set; }
        public virtual Client Client { get; set; }

        public Guid? PremiseId { get; set; }
        public virtual Premise Premise { get; set; }

        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public double Percentage { get; set; }

        public PaymentStatus PaymentStatus { get; set; }
        public PaymentType PaymentType { get; set; }
        public bool IsLatestSchedule { get; set; }

        public string ChequeReference { get; set; }
    }
}
