/*
 * Registers AutoMapper conversions, in both directions, between the local supplier model, the
 * supplier entity and the create, edit and get DTOs. AutoMapper copies members whose names match
 * unless told otherwise, so a property renamed on one side stops being copied.
 */
using AutoMapper;

namespace cytaVex.apps.Module.Suppliers.Models;

public class SupplierProfile : Profile
{
    public SupplierProfile()
    {
        // SupplierLocal -> DTO
        CreateMap<SupplierLocal, cytaVex.Suppliers.Dtos.CreateSupplierDto>();
        CreateMap<cytaVex.Suppliers.Dtos.CreateSupplierDto, SupplierLocal>();

        CreateMap<SupplierLocal, cytaVex.Suppliers.Dtos.EditSupplierDto>();
        CreateMap<cytaVex.Suppliers.Dtos.EditSupplierDto, SupplierLocal>();

        // The supplier entity is paired only with the edit and get DTOs, not the create DTO.
        CreateMap<cytaVex.Suppliers.Supplier, cytaVex.Suppliers.Dtos.EditSupplierDto>();
        CreateMap<cytaVex.Suppliers.Dtos.EditSupplierDto, cytaVex.Suppliers.Supplier>();

        CreateMap<SupplierLocal, cytaVex.Suppliers.Dtos.GetSupplierDto>();
        CreateMap<cytaVex.Suppliers.Dtos.GetSupplierDto, SupplierLocal>();

        CreateMap<cytaVex.Suppliers.Supplier, cytaVex.Suppliers.Dtos.GetSupplierDto>();
        CreateMap<cytaVex.Suppliers.Dtos.GetSupplierDto, cytaVex.Suppliers.Supplier>();

        // Lets an edit DTO become a get DTO and back directly.
        CreateMap<cytaVex.Suppliers.Dtos.EditSupplierDto, cytaVex.Suppliers.Dtos.GetSupplierDto>();
        CreateMap<cytaVex.Suppliers.Dtos.GetSupplierDto, cytaVex.Suppliers.Dtos.EditSupplierDto>();
    }
}
