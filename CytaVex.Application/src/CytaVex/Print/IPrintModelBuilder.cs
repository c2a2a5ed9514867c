/*
 * Print-model contract: one Build call turns a module kind plus untyped current and company
 * objects into a PrintModel.
 */
using Abp.Dependency;
using cytaVex.Common;
using System.Threading.Tasks;

namespace cytaVex.Print;

    /// <summary>
    /// ISingletonDependency makes ABP register any implementation as one shared instance.
    /// </summary>
    public interface IPrintModelBuilder : ISingletonDependency
    {
        Task<PrintModel> Build(ModuleType module , object currentObject    , object companyObject);
    }

    /// <summary>
    /// Cashier is the zero value, so an unset ModuleType reads as Cashier.
    /// </summary>
    public enum ModuleType {
        Cashier, 
        Project,
        Client,
        Apartment,
        ProjectLocal,
        ProjectParking,
        ProjectSupplier,
        ProjectClient,
        ClientApartment,
        ClientLocal,
        ClientParking,
    }
