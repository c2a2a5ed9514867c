/*
 * Input for creating a mode: Name is required, Description is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;

public class CreateModeDto
{
    public Guid Id { get; set; }

    [Required] public string Name { get; set; }

    public string Description { get; set; }
}
