/*
 * Holds the input for creating apartments on one floor, mapped onto Apartment. Name, size, price,
 * type and facade are given once, along with a count.
 */
using Abp.AutoMapper;
using Abp.Domain.Entities.Auditing;
using cytaVex.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Dtos
{
    [AutoMapTo(typeof(Apartment))]
    public class CreateApartmentsDto
    {
        public string? Name { get; set; }
        public string? Description { get; set; }
        public double Size { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the nullable Price in CreateApartmentDto.
        /// </summary>
        public decimal Price { get; set; }
        public Guid AppartmentTypeId { get; set; }
        public Guid AppartmentFacadeId { get; set; }
        public int AppartmentsCount { get; set; }

        [Required]
        public Guid FloorId { get; set; }
    }
}
