/*
 * Read model of a bloc with its floors, its project Id and a derived floor count.
 */
using CytaVex.Projects.Blocs.Floors.Dtos;

namespace CytaVex.Projects.Blocs.Dtos;

public class GetBlocDto : EntityDto<Guid>
{
   [Required]
   public string Name { get; set; }
   public List<GetFloorDto>? Floors { get; set; }
   [Required]
   public Guid ProjectId { get; set; }
   /// <summary>
   /// The count follows Floors: null gives 0, and three floors give 3. The empty setter discards
   /// any assigned value.
   /// </summary>
   public int FloorsCount { get => Floors?.Count ?? 0; set { } }
}
