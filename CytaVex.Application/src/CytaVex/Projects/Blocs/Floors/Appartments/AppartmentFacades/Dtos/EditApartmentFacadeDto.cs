/*
 * Edit input for a façade by Id: a required name and an optional description.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;

public class EditApartmentFacadeDto : EntityDto<Guid>
{
   [Required]
   public string Name {get;set;}
   public string? Description { get;set; }
}
