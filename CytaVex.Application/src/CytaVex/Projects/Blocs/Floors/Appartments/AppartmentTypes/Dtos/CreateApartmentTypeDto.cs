/*
 * Create input for an apartment type: a required name, an optional description and an Id.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;

public class CreateApartmentTypeDto
{
   public Guid Id {get;set;}
   [Required]
   public string Name {get;set;}
   public string? Description { get;set; }
}
