/*
 * Registers two-way Mapster mappings between Parking and its create and edit DTOs with no member
 * rules, so same-named members map by default.
 */
using CytaVex.Projects.Parkings.Dtos;
using Mapster;

namespace CytaVex.Projects.Parkings;

public class ParkingMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<CreateParkingDto, Parking>().TwoWays();
        config.NewConfig<EditParkingDto, Parking>().TwoWays();
    }
}
