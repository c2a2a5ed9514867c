/*
 * Create input mapped onto ApartmentType: Name is required, Description is optional, and Id
 * defaults to Guid.Empty.
 */
using Abp.AutoMapper;
using System;
using System.ComponentModel.DataAnnotations;


namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos
{
    [AutoMapTo(typeof(ApartmentType))]
    public class CreateApartmentTypeDto
    {
        public Guid Id { get; set; }

        [Required]
        public string Name { get; set; }

        public string? Description { get; set; }

    }
}
