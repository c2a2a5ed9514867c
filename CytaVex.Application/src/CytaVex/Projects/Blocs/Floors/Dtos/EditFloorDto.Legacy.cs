/*
 * Inbound floor edit payload mapped onto Floor. Name and owning bloc are required, and apartments
 * travel as nested edit DTOs.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Dtos;
[AutoMapTo(typeof(Floor))]
public class EditFloorDto : EntityDto<Guid>
{
    [Required]
    public string Name { get; set; }
    public List<EditApartmentDto> Appartments { get; set; }
    [Required]
    public Guid BlocId { get; set; }
   
}
