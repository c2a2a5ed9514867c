/*
 * Edit input, by its own Id, for a link between a mode and an apartment.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos;

public class EditApartmentModeDto : EntityDto<Guid>
{
   [Required]
   public Guid ModeId {get;set;}
   public Guid AppartmentId {get;set;}
}
