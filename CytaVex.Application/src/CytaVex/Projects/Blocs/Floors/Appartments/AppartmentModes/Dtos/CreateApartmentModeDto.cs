/*
 * Create input that links a mode to an apartment by their Ids.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos;

public class CreateApartmentModeDto
{
   public Guid ModeId {get;set;}
   public Guid AppartmentId {get;set;}
}
