/*
 * Input for creating an apartment-mode link, mapped onto ApartmentMode; ids left unset are
 * Guid.Empty.
 */
using Abp.AutoMapper;
using System;
using System.ComponentModel.DataAnnotations;


namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos
{
    [AutoMapTo(typeof(ApartmentMode))]
    public class CreateApartmentModeDto
    {
        public Guid ModeId { get; set; }
        public Guid AppartmentId { get; set; }

    }
}
