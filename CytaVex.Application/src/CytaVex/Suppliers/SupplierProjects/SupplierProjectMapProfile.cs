using Mapster;
using CytaVex.Projects;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using CytaVex.Finance;

namespace CytaVex.Suppliers.SupplierProjects
{
    public class SupplierProjectMapProfile : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            config.NewConfig<SupplierProject, GetSupplierProjectDto>();
            // Carrier and Allocation are set through the entity's setters after mapping; the
            // effective carrier falls back to the project.
            config.NewConfig<CreateSupplierProjectDto, SupplierProject>()
                .Ignore(sp => sp.Carrier).Ignore(sp => sp.Allocation)   // ← le ref plat seul est mappé
                .AfterMapping((dto, sp) => { sp.SetCarrier(dto.EffectiveCarrier); sp.SetAllocation(dto.Allocation); });
            // Edits take the same setter path as creates, so the same carrier fallback applies.
            // The navigations of a loaded row are left as they are: copying the input's empty ones
            // would cut the row from its supplier, and EF deletes a row cut from a required parent.
            config.NewConfig<EditSupplierProjectDto, SupplierProject>()
                .Ignore(sp => sp.Carrier).Ignore(sp => sp.Allocation)
                .Ignore(sp => sp.Supplier).Ignore(sp => sp.Project).Ignore(sp => sp.File).Ignore(sp => sp.Cashier).Ignore(sp => sp.Category)
                .AfterMapping((dto, sp) => { sp.SetCarrier(dto.EffectiveCarrier); sp.SetAllocation(dto.Allocation); });
        }
    }
}
