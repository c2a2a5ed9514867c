/*
 * Output shape for reading a premise: AutoMapFrom lets ABP AutoMapper fill it from a Premise
 * entity, with the Guid Id taken from EntityDto. The nested Client is exposed as a GetClientDto,
 * not as the Client entity.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Clients.Dtos;
using cytaVex.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Client = cytaVex.Clients.Client;

namespace cytaVex.Projects.Premises.Dtos
{
    [AutoMapFrom(typeof(Premise))]
    public class GetPremiseDto : EntityDto<Guid>
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public int Size { get; set; }

        [Required]
        public int NumberOfParking { get; set; }

        public decimal? TotalPrice { get; set; }

        [Required]
        public virtual Guid ProjectId { get; set; }

        public string ProjectName { get; set; }

        public Status Status { get; set; }

        public PaymentType? PaymentType { get; set; }

        public Guid? ClientId { get; set; }

        public GetClientDto Client { get; set; }

        public decimal? Payments { get; set; }
        /// <summary>
        /// Payment schedule rows for this premise, typed as the SchedulePremise entity and not as
        /// SchedulePremiseDto.
        /// </summary>
        public virtual List<SchedulePremise> SchedulePremises { get; set; }
    }
}
