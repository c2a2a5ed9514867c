/*
 * Outbound floor view mapped from Floor. It carries the name, the owning bloc and that floor's
 * apartments as nested read DTOs.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Dtos;
[AutoMapFrom(typeof(Floor))]
public class GetFloorDto: EntityDto<Guid>
{
    [Required]
    public string Name { get; set; }
    public List<GetApartmentDto> Apartments { get; set; }
    [Required]
    public Guid BlocId { get; set; }
}
