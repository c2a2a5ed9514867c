/*
 * Edit input for a bloc by Id: a required name, optional floor edits and its project Id.
 */
using CytaVex.Projects.Blocs.Floors.Dtos;

namespace CytaVex.Projects.Blocs.Dtos;

public class EditBlocDto : EntityDto<Guid>
{
   [Required]
   public string Name { get; set; }
   public List<EditFloorDto>? Floors { get; set; }
   public Guid ProjectId { get; set; }
}
