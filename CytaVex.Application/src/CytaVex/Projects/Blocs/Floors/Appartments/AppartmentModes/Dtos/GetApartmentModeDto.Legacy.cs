/*
 * Read model of an apartment-mode link, mapped from ApartmentMode, plus a plain DTO holding the
 * same two ids.
 */
using Abp.AutoMapper;
using Abp.Application.Services.Dto;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos
{
    [AutoMapFrom(typeof(ApartmentMode))]
    public class GetApartmentModeDto : EntityDto<Guid>
    {
        [Required]
        public Guid ModeId { get; set; }
        public Mode? Mode { get; set; }

        [Required]
        public Guid AppartmentId { get; set; }
        /// <summary>
        /// These objects are filled only if the source entity had them loaded, and the lookup by
        /// apartment id includes none.
        /// </summary>
        public Apartment? Apartment { get; set; }
    }

    public class CreateOrUpdateAppartmentModeDto
    {
        public Guid ModeId { get; set; }
        public Guid AppartmentId { get; set; }
    }
}
