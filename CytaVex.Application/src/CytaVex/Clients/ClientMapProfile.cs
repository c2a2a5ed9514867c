/*
 * Registers Mapster mappings between client-related entities and their DTOs, used wherever the
 * application adapts these types.
 */
using CytaVex.Clients.Dtos;
using Mapster;

namespace CytaVex.Clients;

public class ClientMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        // TwoWays also registers each reverse mapping, so every DTO here can be adapted back to
        // its entity.
        config.NewConfig<Client, GetClientDto>().TwoWays();
        config.NewConfig<CreateClientDto, Client>().TwoWays();
        config.NewConfig<EditClientDto, Client>().TwoWays();
        config.NewConfig<Group, GroupDto>().TwoWays();
        config.NewConfig<Tag, TagDto>().TwoWays();
        config.NewConfig<Profession, ProfessionDto>().TwoWays();
        config.NewConfig<ClientStats, ClientStatsDto>().TwoWays();
    }
}
