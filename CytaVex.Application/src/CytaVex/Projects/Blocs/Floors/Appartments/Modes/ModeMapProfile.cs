/*
 * Registers Mapster mappings between Mode and its get, create and edit DTOs, each also mapped in
 * reverse via TwoWays.
 */
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using Mapster;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Modes;

public class ModeMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<Mode, GetModeDto>().TwoWays();
        config.NewConfig<CreateModeDto, Mode>().TwoWays();
        config.NewConfig<EditModeDto, Mode>().TwoWays();
    }
}
