/*
 * Input for creating a floor in a bloc, with an optional name and optional nested apartment create
 * DTOs.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Dtos;

public class CreateFloorDto
{
    public string? Name { get; set; }
    public List<CreateApartmentDto>? Apartments { get; set; }

    public Guid BlocId { get; set; }
}
