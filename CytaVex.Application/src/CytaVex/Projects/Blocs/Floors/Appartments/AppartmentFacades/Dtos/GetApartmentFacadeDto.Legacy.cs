/*
 * Output shape mapped from an apartment facade: id, name, description and creation time.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using System;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos
{
    [AutoMapFrom(typeof(ApartmentFacade))]
    public class GetApartmentFacadeDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreationTime { get; set; }

    }
}
