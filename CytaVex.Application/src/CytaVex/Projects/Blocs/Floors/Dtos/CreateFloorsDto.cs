/*
 * Request to add a number of floors to the bloc given by BlocId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CytaVex.Projects.Blocs.Floors.Dtos;

public class CreateFloorsDto
{
    public int FloorsCount { get; set; }

    [Required]
    public Guid BlocId { get; set; }
}
