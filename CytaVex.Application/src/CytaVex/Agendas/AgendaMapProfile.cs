/*
 * Mapster settings for agendas: entity to DTO maps by default, while DTO to entity skips Carrier
 * and then sets it from EffectiveCarrier.
 */
using CytaVex.Agendas.Dtos;
using Mapster;
using AgendaEntity = CytaVex.Agenda.Agenda;

namespace CytaVex.Agendas;

public class AgendaMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<AgendaEntity, AgendaDto>();

        config.NewConfig<AgendaDto, AgendaEntity>()
            .Ignore(a => a.Carrier) // réécrit par AfterMapping
            .AfterMapping((dto, agenda) => agenda.SetCarrier(dto.EffectiveCarrier));
    }
}
