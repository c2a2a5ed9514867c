/*
 * Read model of an apartment type with its name, description and creation time.
 */
namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;

public class GetApartmentTypeDto : EntityDto<Guid>
{
   public string? Name {get;set;}
   public string? Description { get;set; }

   public DateTime CreationTime { get;set; }
}
