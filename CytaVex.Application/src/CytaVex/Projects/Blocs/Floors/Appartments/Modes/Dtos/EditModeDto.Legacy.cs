/*
 * Input for updating a Mode identified by the inherited Guid Id. Name is required, while
 * Description may be left empty.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos
{
    [AutoMapTo(typeof(Mode))]
    public class EditModeDto : EntityDto<Guid>
    {
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
