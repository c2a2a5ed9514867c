/*
 * Input for editing a mode by its Guid id; only Name is required.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Domain;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;

public class EditModeDto : EntityDto<Guid>
{
    [Required]
    public string Name { get; set; }

    public string Description { get; set; }
}
