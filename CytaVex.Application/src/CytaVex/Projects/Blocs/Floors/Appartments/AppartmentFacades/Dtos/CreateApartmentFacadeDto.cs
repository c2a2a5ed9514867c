/*
 * Create input for a façade: a required name, an optional description and an Id.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;

public class CreateApartmentFacadeDto
{
   public Guid Id {get;set;}
   [Required]
   public string Name {get;set;}
   public string? Description { get;set; }
}
