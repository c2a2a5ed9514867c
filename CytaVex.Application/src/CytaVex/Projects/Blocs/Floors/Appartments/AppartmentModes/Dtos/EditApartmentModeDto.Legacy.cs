/*
 * Update input for an apartment-mode link: the inherited Id picks the row, and the mapping copies
 * both ids onto it.
 */
using Abp.AutoMapper;
using Abp.Application.Services.Dto;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos
{
    [AutoMapTo(typeof(ApartmentMode))]
    public class EditApartmentModeDto : EntityDto<Guid>
    {
        [Required]
        public Guid ModeId { get; set; }
        public Guid AppartmentId { get; set; }

    }
}
