using System;
using System.Collections.Generic;
using AutoMapper;
using cytaVex.Clients;
using cytaVex.Clients.Dtos;
using Newtonsoft.Json;

namespace cytaVex.apps.Module.Clients.Models;

public class ClientProfile:Profile
{
    public ClientProfile()
    {
        // ClientsLocal holds TagIds as a Guid list, while the DTOs hold them as JSON text. A null
        // list is written as the text "null".
        CreateMap<ClientsLocal, CreateClientDto>()
            .ForMember(dest => dest.TagIds, opt => opt.MapFrom(src => JsonConvert.SerializeObject(src.TagIds)));


        // Null text stays null, and the text "null" also reads back as null. Malformed JSON throws
        // during mapping.
        CreateMap<CreateClientDto, ClientsLocal>()
            .ForMember(dest => dest.TagIds, opt => opt.MapFrom(src => src.TagIds == null ? null : JsonConvert.DeserializeObject<List<Guid>>(src.TagIds)));


        CreateMap<ClientsLocal, EditClientDto>()
            .ForMember(dest => dest.TagIds, opt => opt.MapFrom(src => JsonConvert.SerializeObject(src.TagIds)));


        CreateMap<EditClientDto, ClientsLocal>()
            .ForMember(dest => dest.TagIds, opt => opt.MapFrom(src => src.TagIds == null ? null : JsonConvert.DeserializeObject<List<Guid>>(src.TagIds)));

        CreateMap<GetClientDto, ClientsLocal>()
            .ForMember(dest => dest.TagIds, opt => opt.MapFrom(src => src.TagIds == null ? null : JsonConvert.DeserializeObject<List<Guid>>(src.TagIds)));
        
        CreateMap<ClientsLocal, GetClientDto>()
            .ForMember(dest => dest.TagIds, opt => opt.MapFrom(src => JsonConvert.SerializeObject(src.TagIds)));


        // Client maps by matching member names only, with no TagIds conversion.
        CreateMap<Client, GetClientDto>();
        CreateMap<GetClientDto, Client>();

        CreateMap<CreateClientDto, GetClientDto>();
        CreateMap<GetClientDto, CreateClientDto>();

        
        CreateMap<EditClientDto, GetClientDto>();
        CreateMap<GetClientDto, EditClientDto>();
    }
}
