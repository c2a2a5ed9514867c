/*
 * Registers Mapster mappings between Apartment and its get, create and edit DTOs, with TwoWays
 * adding each reverse mapping.
 */
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using Mapster;

namespace CytaVex.Projects.Blocs.Floors.Appartments;

public class ApartmentMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<Apartment, GetApartmentDto>().TwoWays();
        config.NewConfig<CreateApartmentDto, Apartment>().TwoWays();
        config.NewConfig<EditApartmentDto, Apartment>().TwoWays();
    }
}
