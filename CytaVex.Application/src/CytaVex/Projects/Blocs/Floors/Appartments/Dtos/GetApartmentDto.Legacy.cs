/*
 * Read model filled from Apartment through AutoMapFrom. It carries the apartment's own fields and
 * its related client, type, facade, floor, modes and schedule entries. It also has project-name
 * and payment fields, plus a display name built from the client.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using AutoMapper.Configuration.Annotations;
using cytaVex.Clients.Dtos;
using cytaVex.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Dtos
{
    [AutoMapFrom(typeof(Apartment))]
    public class GetApartmentDto : EntityDto<Guid>
    {
        [Required]
        public string? Name { get; set; }
        public string? Description { get; set; }
        [Required]
        public double Size { get; set; }
        /// <summary>
        /// Required rejects a null Price when this DTO is validated.
        /// </summary>
        [Required]
        public decimal? Price { get; set; }
        
        public Status Status { get; set; }
        public PaymentType? PaymentType { get; set; }

        public Guid? ClientId { get; set; }
        public GetClientDto Client { get; set; }
        [Required]
        public Guid ApartmentTypeId { get; set; }
        public ApartmentType ApartmentType { get; set; }

        [Required]
        public Guid ApartmentFacadeId { get; set; }
        public ApartmentFacade ApartmentFacade { get; set; }

        public List<ApartmentMode>? ApartmentModes { get; set; }
        [Required]
        public Guid FloorId { get; set; }
        public Floor Floor { get; set; }
        public decimal? Amount { get; set; }

        public string ProjectName { get; set; }
        public decimal? NextPayment { get; set; }
        /// <summary>
        /// Starts as null and stays null unless something assigns it.
        /// </summary>
        public DateTime? NextPaymentDate { get; set; } = null;
        public decimal? Payment { get; set; }
        public virtual List<ScheduleApartment> ScheduleApartment { get; set; }
        /// <summary>
        /// Ignore stops AutoMapper from mapping this member. It is computed on each read: a null
        /// ClientId gives "-". Otherwise Client must be populated, and FirstName "Ana" with
        /// LastName "Ruiz" gives "Ana Ruiz".
        /// </summary>
        [Ignore]
        public string ClientName => ClientId is null ? "-" : Client.FirstName + " " + Client.LastName;
    }
}
