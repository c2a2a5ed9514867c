/*
 * Input for editing a Bloc. The Id comes from EntityDto<Guid>, and the nested floors use their own
 * edit shape.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Projects.Blocs.Floors.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Dtos
{
    [AutoMapTo(typeof(Bloc))]
    public class EditBlocDto : EntityDto<Guid>
    {
        [Required]
        public string Name { get; set; }
        public List<EditFloorDto> Floors { get; set; }
    }
}
