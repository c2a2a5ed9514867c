using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Carriers;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Suppliers.SupplierProjects.Dtos;

namespace CytaVex.Apps.Module.Suppliers;

/// <summary>
/// The supplier-link panel (<see cref="AddEditSupplierProjectViewModel"/>) other modules open in
/// the sliding content; registered by the module conventions.
/// </summary>
public class SupplierProjectUiFactory : ISupplierProjectUiFactory
{
    public object CreateAddSupplierProjectLink(CarrierRef carrier) =>
        ApplicationServiceProvider.CreateInstance(typeof(AddEditSupplierProjectViewModel),
            new GetSupplierProjectDto { Carrier = carrier, ProjectId = carrier.PromotionId }, true);

    public object CreateEditSupplierProjectLink(GetSupplierProjectDto supplierProject, bool isSupplierChangable = true) =>
        ApplicationServiceProvider.CreateInstance(typeof(AddEditSupplierProjectViewModel), supplierProject, isSupplierChangable);
}
