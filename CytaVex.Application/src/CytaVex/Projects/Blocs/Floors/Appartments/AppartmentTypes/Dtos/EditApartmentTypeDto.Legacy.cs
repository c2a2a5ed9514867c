/*
 * Update input mapped onto ApartmentType: the inherited Id selects the row, Name must be present
 * and Description may be null.
 */
using Abp.AutoMapper;
using Abp.Application.Services.Dto;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos
{
    [AutoMapTo(typeof(ApartmentType))]
    public class EditApartmentTypeDto : EntityDto<Guid>
    {
        [Required]
        public string Name { get; set; }

        public string? Description { get; set; }
    }
}
