/*
 * Input for editing an apartment facade by its Id from EntityDto<Guid>; the name is required.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos
{
    [AutoMapTo(typeof(ApartmentFacade))]
    public class EditApartmentFacadeDto : EntityDto<Guid>
    {
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }

    }
}
