/*
 * Read shape of a floor, mapped two ways with Floor. It carries its bloc id and, optionally, its
 * apartments as read DTOs.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Dtos;

public class GetFloorDto : EntityDto<Guid>
{
    [Required]
    public string Name { get; set; }
    public List<GetApartmentDto>? Apartments { get; set; }

    [Required]
    public Guid BlocId { get; set; }
}
