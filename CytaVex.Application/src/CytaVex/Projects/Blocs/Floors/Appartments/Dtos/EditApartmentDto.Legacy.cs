using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Cashiers;
using System.Collections.Generic;
using System;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Dtos
{
    /// <summary>
    /// Carries the fields for updating an existing apartment, identified by the Guid Id inherited
    /// from EntityDto, and is mapped onto Apartment.
    /// </summary>
    [AutoMapTo(typeof(Apartment))]
    public class EditApartmentDto : EntityDto<Guid>
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public double Size { get; set; }
        public double Price { get; set; }
        public Status Status { get; set; }
        /// <summary>
        /// Typed as CashierType, while the create and read DTOs use PaymentType for a property of
        /// the same name.
        /// </summary>
        public CashierType? PaymentType { get; set; }

        public Guid? ClientId { get; set; }

        public Guid AppartmentTypeId { get; set; }

        public Guid AppartmentFacadeId { get; set; }

        public List<ApartmentMode>? AppartmentModes { get; set; }
        public Guid FloorId { get; set; }
        /// <summary>
        /// Supplied by the caller here, not computed from Size and Price as in CreateApartmentDto.
        /// </summary>
        public decimal? Amount { get; set; }
        public decimal? Payment { get; set; }
    }
}
