/*
 * Input for creating a Mode, mapped onto it. Unlike EditModeDto, it lets the caller supply the Id
 * directly.
 */
using Abp.AutoMapper;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos
{
    [AutoMapTo(typeof(Mode))]
    public class CreateModeDto
    {
        public Guid Id { get; set; }

        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
