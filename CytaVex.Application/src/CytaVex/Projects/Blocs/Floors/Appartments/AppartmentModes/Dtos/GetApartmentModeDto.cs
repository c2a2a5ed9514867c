/*
 * Inputs and a read model for the link between a mode and an apartment. The read model may carry
 * both loaded entities.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos;

public class CreateOrUpdateAppartmentModeDto
{
   public Guid ModeId {get;set;}
   public Guid  AppartmentId {get;set;}
}

public class GetApartmentModeDto : EntityDto<Guid>
{
   [Required]
   public Guid ModeId {get;set;}
   public Mode? Mode {get;set;}
   [Required]
   public Guid AppartmentId {get;set;}
   public Apartment? Apartment {get;set;}
}
