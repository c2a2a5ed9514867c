/*
 * Read model of an apartment type; GetAllTypesFromDB fills it by projection rather than through
 * the mapping.
 */
using Abp.AutoMapper;
using Abp.Application.Services.Dto;
using System;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos
{
    [AutoMapFrom(typeof(ApartmentType))]
    public class GetApartmentTypeDto : EntityDto<Guid>
    {

        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreationTime { get; set; }

    }
}
