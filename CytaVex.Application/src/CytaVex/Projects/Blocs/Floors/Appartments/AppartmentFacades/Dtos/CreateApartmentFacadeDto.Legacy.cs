/*
 * Input for creating an apartment facade, with a required name; the caller may set Id.
 */
using Abp.AutoMapper;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos
{
    [AutoMapTo(typeof(ApartmentFacade))]
    public class CreateApartmentFacadeDto
    {
        public Guid Id { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
