/*
 * Turns a record from one of several modules (cashier entry, client, project, apartment, premise
 * or parking) into a flat PrintModel of strings and ids for printing, alongside the company's name
 * and address. Build chooses one private builder by module type. Most builders copy fields
 * straight from the given DTO. The cashier builder also awaits project, client or supplier lookups
 * through the injected services to fill names and addresses the entry holds only as ids. Each call
 * starts a new PrintModel, and nothing is kept between calls.
 */
using Abp.Application.Services.Dto;
using Abp.Dependency;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Clients;
using cytaVex.Clients.Dtos;
using cytaVex.Configuration.Dto;
using cytaVex.Projects;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Projects.Dtos;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;
using cytaVex.Repositories.Projects.Dto;
using cytaVex.Suppliers;
using cytaVex.Suppliers.Dtos;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace cytaVex.Print
{
    /// <summary>
    /// Registered with ABP as a singleton, so one instance serves every request; its only fields
    /// are the services injected once at construction.
    /// </summary>
    public class PrintModelBuilder : IPrintModelBuilder, ISingletonDependency
    {
        private readonly ICashierAppService _cashierAppService;
        private readonly IProjectAppService _projectAppService;
        private readonly IClientAppService _clientAppService;
        private readonly ISupplierAppService _supplierService;
        /// <summary>
        /// The four services are used only by the cashier builder to resolve ids into names and
        /// addresses.
        /// </summary>
        public PrintModelBuilder(ICashierAppService cashierAppService,
                                 IProjectAppService projectAppService, 
                                 IClientAppService clientAppService,
                                 ISupplierAppService supplierService
                                 ) 
        {
            _cashierAppService = cashierAppService;
            _projectAppService = projectAppService;
            _clientAppService = clientAppService;
            _supplierService = supplierService;
        }
        /// <summary>
        /// Callers must pass the DTO type that matches the module, because each `as` cast yields
        /// null for any other type and the builders then read from it. An unlisted module returns
        /// null rather than throwing.
        /// </summary>
        public async Task<PrintModel> Build(ModuleType module, object currentObject, object companyObject)
        {
            
            switch (module)
            {
                case ModuleType.Cashier:
                        return await GetPrintModelFromCashier( currentObject as GetCashierDto, companyObject as CompanySettingDto );
                case ModuleType.Client: 
                         return await GetPrintModelFromClient(currentObject as GetClientDto, companyObject as CompanySettingDto);
                case ModuleType.Project:
                         return await GetPrintModelFromProject(currentObject as GetAllProjectsDto, companyObject as CompanySettingDto);
                case ModuleType.Apartment:
                         return await GetPrintModelFromApartment(currentObject as GetApartmentDto ,  companyObject as CompanySettingDto);
                case ModuleType.ProjectLocal:
                         return await GetPrintModelFromProjectLocals(currentObject as GetPremiseDto ,  companyObject as CompanySettingDto);
                case ModuleType.ProjectParking:
                         return await GetPrintModelFromProjectParkings(currentObject as GetParkingDto ,  companyObject as CompanySettingDto);
                default:
                         return null;
            }
           
        }


        private async Task<PrintModel> GetPrintModelFromApartment(GetApartmentDto currentObject, CompanySettingDto companyObject)
        {
            // Only apartment fields, the date and the company fields are set; every other
            // PrintModel property keeps its default.
            var apartment = new PrintModel();
            // The full date of the day, e.g. the 5th of March 2026 gives "05/03/2026"; the local
            // clock is used.
            apartment.NowDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            apartment.ApartmentName = currentObject.Name;
            apartment.ApartmentProjectName = currentObject.ProjectName;
            apartment.ApartmentClientName = currentObject.ClientName;
            apartment.ApartmentDescription = currentObject.Description;
            // Price and Status use current-culture or enum-name formatting, so decimal separators
            // follow the server's culture, unlike the invariant formatting in the cashier builder.
            apartment.ApartmentPrice = currentObject.Price.ToString();
            apartment.ApartmentStatus = currentObject.Status.ToString();
            apartment.CompanyName = companyObject.Name;
            apartment.CompanyAddress = companyObject.Address;


            return apartment;
        }

        private async Task<PrintModel> GetPrintModelFromProject(GetAllProjectsDto currentObject, CompanySettingDto companyObject)
        {
            var project = new PrintModel();
            project.NowDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            project.ProjectId = currentObject.Id;
            project.ProjectName = currentObject.Name;
            project.ProjectAddress = currentObject.Address;
            // ProjectDate is formatted with the current culture's default pattern, not the fixed
            // "dd/MM/yyyy" used for NowDate.
            project.ProjectDate = currentObject.ProjectDate.ToString();
            project.ProjectStatus = currentObject.CurrentProjectStatus.ToString();
            project.CompanyName = companyObject.Name;
            project.CompanyAddress = companyObject.Address;


            return project;
        }

        private async Task<PrintModel> GetPrintModelFromCashier(GetCashierDto currentObject, CompanySettingDto companyObject)
        {
            var printModel = new PrintModel();
            printModel.NowDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            printModel.CashierType = currentObject.CashierType.ToString();
            // Invariant culture keeps the date and amount text the same whatever culture the
            // server runs under.
            printModel.CashierDate = currentObject.Date.ToString(CultureInfo.InvariantCulture);
            printModel.CashierAmount = currentObject.Amount.ToString(CultureInfo.InvariantCulture);
              
            // EntityType and EntityId are nullable here; with no entity both stay null instead of
            // throwing.
            printModel.EntityType = currentObject.EntityType?.ToString();
            printModel.EntityId = currentObject.EntityId?.ToString();

            // CashierName is an object, not a string, and only its Name is copied; the id is
            // printed separately.
            printModel.CashierName = currentObject.CashierName?.Name;
            printModel.CashierNameId = currentObject.CashierNameId?.ToString();
            printModel.TransactionType = currentObject.TransactionType.ToString();

            printModel.ProjectName = currentObject.Project?.Name;
            // When ProjectId is set, the name fetched here overwrites the one taken from the
            // Project navigation just above.
            if (currentObject.ProjectId.HasValue)
            {
                // The cast is safe because HasValue was checked; the fetched project also supplies
                // ProjectAddress, which the navigation value does not fill.
                var project = await _projectAppService.GetAsync(new EntityDto<Guid>((Guid)currentObject.ProjectId));
                printModel.ProjectName = project.Name;
                printModel.ProjectAddress = project.Address;
            }


            // For a client entry the cast of EntityId needs a value; a client entry without one
            // throws InvalidOperationException from the nullable conversion.
            if (currentObject.EntityType == CashierEntityType.Client)
            {
                var  client= await _clientAppService.GetAsync(new EntityDto<Guid>((Guid)currentObject.EntityId));
                // Only this path sets the client id and names; supplier and apartment paths fill
                // just the address.
                printModel.ClientId = client.Id;
                printModel.ClientAddress = client.Address;
                printModel.ClientFirstName = client.FirstName;
                printModel.ClientLastName = client.LastName;
            }


            if (currentObject.EntityType == CashierEntityType.Supplier)
            {
                // The supplier's CompanyAddress is placed in ClientAddress, so templates read one
                // address field for either counterpart; no name fields are set for suppliers.
                var client = await _supplierService.GetAsync(new EntityDto<Guid>((Guid)currentObject.EntityId));
                printModel.ClientAddress = client.CompanyAddress; 
            }

            // For an apartment entry that is not a supplier entry and carries an entity id, the
            // entity is fetched as a client.
            if (currentObject.PropertyType == CashierPropertyType.Apartment
                && currentObject.EntityType != CashierEntityType.Supplier
                && currentObject.EntityId.HasValue)
            {
                // This block runs after the client and supplier blocks, so for an apartment entry
                // the address it writes is the final ClientAddress.
                var client = await _clientAppService.GetAsync(new EntityDto<Guid>((Guid)currentObject.EntityId));
                printModel.ClientAddress = client.Address;
            }


            // Company fields come from the settings object, not from any lookup, and are set after
            // all awaited calls.
            printModel.CompanyName = companyObject.Name;
            printModel.CompanyAddress = companyObject.Address;


            return printModel;
        }

        private async Task<PrintModel> GetPrintModelFromClient(GetClientDto currentObject, CompanySettingDto companyObject)
        {
            var client = new PrintModel();
            client.NowDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            // No service calls are made; all client fields come from the DTO as given.
            client.ClientId = currentObject.Id;
            client.ClientFirstName = currentObject.FirstName;
            client.ClientLastName = currentObject.LastName;
            client.ClientAddress = currentObject.Address;     
            client.ClientCity = currentObject.City;
            client.CompanyName = companyObject.Name;
            client.CompanyAddress = companyObject.Address;
            

            return client;
        }

        private async Task<PrintModel> GetPrintModelFromProjectLocals(GetPremiseDto currentObject, CompanySettingDto companyObject)
        {
            var premise = new PrintModel();
            premise.NowDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            premise.ProjectLocalName = currentObject.Name;
            premise.ProjectLocalProjectName = currentObject.ProjectName;
            // TotalPrice is formatted with the current culture, as for apartments.
            premise.ProjectLocalTotalPrice = currentObject.TotalPrice.ToString();
            premise.CompanyName = companyObject.Name;
            premise.CompanyAddress = companyObject.Address;

            return premise;
        }

        private async Task<PrintModel> GetPrintModelFromProjectParkings(GetParkingDto currentObject, CompanySettingDto companyObject)
        {
            var parking = new PrintModel();

            parking.NowDate = DateTime.Now.Date.ToString("dd/MM/yyyy");
            parking.ProjectParkingName = currentObject.Name;
            parking.ProjectParkingProjectName = currentObject.ProjectName;
            // Parking mirrors the premise builder field for field, with its own
            // ProjectParking-prefixed properties.
            parking.ProjectParkingTotalPrice = currentObject.TotalPrice.ToString();
            parking.CompanyName = companyObject.Name;
            parking.CompanyAddress = companyObject.Address;

            return parking;
        }
    }
}
