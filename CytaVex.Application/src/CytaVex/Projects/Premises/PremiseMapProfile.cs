/*
 * Registers Mapster mappings in both directions between Premise and the create and edit DTOs,
 * matching members by name.
 */
using CytaVex.Projects.Premises.Dtos;
using Mapster;

namespace CytaVex.Projects.Premises;

public class PremiseMapProfile : IRegister
{
	public void Register(TypeAdapterConfig config)
	{
		// Create to Entity
		config.NewConfig<CreatePremiseDto, Premise>()

		    // Edite to Entity
		.TwoWays();
		config.NewConfig<EditPremiseDto, Premise>()
		.TwoWays();
	}
}
