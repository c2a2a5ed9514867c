/*
 * Carries the input for creating one apartment and is mapped onto Apartment through the AutoMapTo
 * attribute. Amount is derived from Size and Price, not set by the caller.
 */
using Abp.AutoMapper;
using Abp.Domain.Entities.Auditing;
using cytaVex.Cashiers;
using cytaVex.Enums;
using System;
using System.Collections.Generic;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Dtos
{
    [AutoMapTo(typeof(Apartment))]
    public class CreateApartmentDto
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public double Size { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// Lifted decimal arithmetic gives null when Price is null. Size 80.5 with Price 1000 gives
        /// 80500.
        /// </summary>
        public decimal? Amount => (decimal)Size * Price;
        public Status Status { get; set; }
        public Guid ApartmentTypeId { get; set; }
        public Guid ApartmentFacadeId { get; set; }

        public Guid? ClientId { get; set; }

        public List<ApartmentMode>? AppartmentModes { get; set; }
        public PaymentType? PaymentType { get; set; }
    }
}
