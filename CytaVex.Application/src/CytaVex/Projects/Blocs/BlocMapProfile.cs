/*
 * Registers two-way Mapster mappings between Bloc and its read, create and edit DTOs. The edit
 * mapping skips Floors.
 */
using CytaVex.Projects.Blocs.Dtos;
using Mapster;

namespace CytaVex.Projects.Blocs;

public class BlocMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<Bloc, GetBlocDto>().TwoWays();

        config.NewConfig<CreateBlocDto, Bloc>()
            .TwoWays();

        config.NewConfig<EditBlocDto, Bloc>()
            .TwoWays()
            .Ignore(bloc => bloc.Floors);
    }
}
