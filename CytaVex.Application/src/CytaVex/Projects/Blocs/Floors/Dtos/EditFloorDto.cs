/*
 * Edit shape of a floor, keyed by Guid, requiring a name and bloc id. Its Apartments are ignored
 * when it is mapped onto a Floor.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Dtos;

public class EditFloorDto : EntityDto<Guid>
{
    [Required]
    public string Name { get; set; }
    public List<EditApartmentDto> Apartments { get; set; }

    [Required]
    public Guid BlocId { get; set; }
}
