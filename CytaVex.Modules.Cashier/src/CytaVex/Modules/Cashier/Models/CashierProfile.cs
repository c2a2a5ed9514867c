/*
 * Registers two-way Mapster mappings between CashierLocal and the Get, Create and Edit cashier
 * DTOs, between CashierName and its DTO, and between the cashier entity, EditCashierDto and
 * GetCashierDto. Each NewConfig uses Mapster's default name matching, so same-named properties are
 * copied.
 */
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using Mapster;

namespace CytaVex.Modules.Cashier.Models
{
    public class CashierProfile : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            config.NewConfig<CashierLocal, GetCashierDto>();
            config.NewConfig<GetCashierDto, CashierLocal>();

            config.NewConfig<CashierLocal, CreateCashierDto>();
            config.NewConfig<CreateCashierDto, CashierLocal>();

            config.NewConfig<CashierLocal, EditCashierDto>();
            config.NewConfig<EditCashierDto, CashierLocal>(); 
            config.NewConfig<CashierNameDto, CashierName>();
            config.NewConfig<CashierName, CashierNameDto>();

            // The full name is needed because, inside this namespace, a bare Cashier resolves to
            // the CytaVex.Modules.Cashier namespace rather than the entity type.
            config.NewConfig<CytaVex.Cashiers.Cashier, EditCashierDto>();
            config.NewConfig<EditCashierDto, CytaVex.Cashiers.Cashier>();

            config.NewConfig<GetCashierDto, EditCashierDto>();
            config.NewConfig<EditCashierDto, GetCashierDto>();
        }
    }
}
