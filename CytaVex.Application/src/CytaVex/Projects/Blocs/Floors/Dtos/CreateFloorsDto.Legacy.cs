/*
 * Says how many floors to generate and which bloc receives them.
 */
using System;
using Abp.AutoMapper;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Projects.Blocs.Floors.Dtos;

[AutoMapTo(typeof(Floor))]
public class CreateFloorsDto
{
    public int FloorsCount { get; set; }
    [Required]
    public Guid BlocId { get; set; }
}
