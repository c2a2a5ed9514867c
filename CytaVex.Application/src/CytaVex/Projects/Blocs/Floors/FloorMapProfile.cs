/*
 * Registers two-way Mapster mappings between Floor and its read, create and edit DTOs. The edit
 * mapping ignores Apartments, so apartments are never copied from an EditFloorDto.
 */
using CytaVex.Projects.Blocs.Floors.Dtos;
using Mapster;

namespace CytaVex.Projects.Blocs.Floors;

public class FloorMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<Floor, GetFloorDto>().TwoWays();

        config.NewConfig<CreateFloorDto, Floor>()
            .TwoWays();

        config.NewConfig<EditFloorDto, Floor>()
            .TwoWays()
            .Ignore(floor => floor.Apartments);
    }
}
