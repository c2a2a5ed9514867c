/*
 * Registers AutoMapper maps in both directions between CashierLocal and the get, create and edit
 * cashier DTOs. It also maps both ways between CashierNameDto and CashierName, matching members by
 * name.
 */
using AutoMapper;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;

namespace cytaVex.Modules.Cashier.Models
{
    public class CashierProfile : Profile
    {
        public CashierProfile()
        {
            CreateMap<CashierLocal, GetCashierDto>();
            CreateMap<GetCashierDto, CashierLocal>();
            CreateMap<CashierLocal, CreateCashierDto>();
            CreateMap<CreateCashierDto, CashierLocal>();
            CreateMap<CashierLocal, EditCashierDto>();
            CreateMap<EditCashierDto, CashierLocal>();
            // Mapping in both directions lets a name be converted either way with the same
            // profile.
            CreateMap<CashierNameDto, CashierName>();
            CreateMap<CashierName, CashierNameDto>();
        }
    }
}
