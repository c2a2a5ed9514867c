/*
 * Edit input for an apartment type by Id: a required name and an optional description.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;

public class EditApartmentTypeDto : EntityDto<Guid>
{
   [Required]
   public string Name {get;set;}
   public string? Description { get;set; }
}
