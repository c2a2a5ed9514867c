/*
 * Parking creation input with a name, the owning project id and a Project object, but no mapping
 * attribute.
 */
using System.ComponentModel.DataAnnotations;
using cytaVex.Enums;

namespace cytaVex.Projects.Parkings.Dtos;

public class CreateParkingsDto
{
    [Required] public string Name { get; set; }
    [Required] public virtual Guid ProjectId { get; set; }
    public virtual Project Project { get; set; }
}
