/*
 * Registers Mapster mappings among ClientsLocal, Client and the create, edit and get client DTOs.
 * The DTOs hold TagIds as a JSON string, while ClientsLocal holds a list of Guids, so those pairs
 * convert explicitly. The remaining pairs use Mapster's default name matching.
 */
using System;
using System.Collections.Generic;
using Mapster;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Apps.Module.Clients.Models;
using Newtonsoft.Json;

namespace CytaVex.Apps.Module.Clients.Profiles;

public partial class ClientProfile
{
    public void Register(TypeAdapterConfig config)
    {
        // Newtonsoft serializes a null list as the text "null", so this direction never yields a
        // null TagIds string.
        config.NewConfig<ClientsLocal, CreateClientDto>()
            .Map(dest => dest.TagIds, src => JsonConvert.SerializeObject(src.TagIds));


        // A null JSON string maps to a null list instead of reaching the deserializer.
        config.NewConfig<CreateClientDto, ClientsLocal>()
            .Map(dest => dest.TagIds, src => src.TagIds == null ? null : JsonConvert.DeserializeObject<List<Guid>>(src.TagIds));


        config.NewConfig<ClientsLocal, EditClientDto>()
            .Map(dest => dest.TagIds, src => JsonConvert.SerializeObject(src.TagIds));


        config.NewConfig<EditClientDto, ClientsLocal>()
            .Map(dest => dest.TagIds, src => src.TagIds == null ? null : JsonConvert.DeserializeObject<List<Guid>>(src.TagIds));

        config.NewConfig<GetClientDto, ClientsLocal>()
            .Map(dest => dest.TagIds, src => src.TagIds == null ? null : JsonConvert.DeserializeObject<List<Guid>>(src.TagIds));
        
        config.NewConfig<ClientsLocal, GetClientDto>()
            .Map(dest => dest.TagIds, src => JsonConvert.SerializeObject(src.TagIds));


        config.NewConfig<Client, GetClientDto>();
        config.NewConfig<GetClientDto, Client>();

        config.NewConfig<CreateClientDto, GetClientDto>();
        config.NewConfig<GetClientDto, CreateClientDto>();

        
        config.NewConfig<EditClientDto, GetClientDto>();
        config.NewConfig<GetClientDto, EditClientDto>();
    }
}
