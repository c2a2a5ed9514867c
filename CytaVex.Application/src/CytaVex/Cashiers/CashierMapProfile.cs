/*
 * Registers Mapster mappings between the cashier entity and its read, create and edit DTOs, each
 * configured to map in both directions.
 */
using CytaVex.Cashiers.Dtos;
using Mapster;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Cashiers;

public class CashierMapProfile: IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<Cashier, GetCashierDto>().TwoWays();
        config.NewConfig<CreateCashierDto, Cashier>().TwoWays();
        config.NewConfig<EditCashierDto, Cashier>().TwoWays();
    }
}
