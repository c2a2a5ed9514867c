/*
 * Input for creating a bloc: a required name, optional floor inputs and its project Id.
 */
using CytaVex.Projects.Blocs.Floors.Dtos;

namespace CytaVex.Projects.Blocs.Dtos;

public class CreateBlocDto
{
   [Required]
   public string Name { get; set; }
   public List<CreateFloorDto>? Floors { get; set; }
   public Guid ProjectId { get; set; }
}
