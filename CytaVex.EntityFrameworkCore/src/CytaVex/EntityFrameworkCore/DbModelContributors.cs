/*
 * Lists the model contributors that the platform context is built from, which the module's service
 * registration adds one by one as singletons so the context can gather every module's model.
 */
using System.Collections.Generic;
using CytaVex.Infrastructure;
using CytaVex.Modules.Accounting.Data;
using CytaVex.Modules.Agenda.Data;
using CytaVex.Modules.Cashier.Data;
using CytaVex.Modules.Clients.Data;
using CytaVex.Modules.Crm.Data;
using CytaVex.Modules.Listings.Data;
using CytaVex.Modules.Promotions.Data;
using CytaVex.Modules.Projects.Data;
using CytaVex.Modules.Purchases.Data;
using CytaVex.Modules.Chantier.Data;
using CytaVex.Modules.Sales.Data;
using CytaVex.Modules.Rentals.Data;
using CytaVex.Modules.Suppliers.Data;
using CytaVex.Modules.Sav.Data;
using CytaVex.Modules.Financing.Data;
using CytaVex.Modules.Legal.Data;
using CytaVex.Modules.Hr.Data;
using CytaVex.Modules.Ai.Data;

namespace CytaVex.EntityFrameworkCore;

/// Every model contributor the platform context is built from.
public static class DbModelContributors
{
    /// <summary>
    /// Each call builds a fresh list of new instances, eighteen in all, so callers share none. The
    /// promotions and projects modules both define a type named ProjectsModelContributor, so those
    /// two entries are written with full namespaces; a module left out of this list never reaches
    /// the service container.
    /// </summary>
    public static IReadOnlyList<IDbModelContributor> CreateAll() =>
    [
        new AccountingModelContributor(),
        new AgendaModelContributor(),
        new CashierModelContributor(),
        new ClientsModelContributor(),
        new CrmModelContributor(),
        new ListingsModelContributor(),
        new CytaVex.Modules.Promotions.Data.ProjectsModelContributor(),      // promotions module
        new CytaVex.Modules.Projects.Data.ProjectsModelContributor(),
        new PurchasesModelContributor(),
        new ChantierModelContributor(),
        new SalesModelContributor(),
        new RentalsModelContributor(),
        new SuppliersModelContributor(),
        new SavModelContributor(),
        new FinancingModelContributor(),
        new LegalModelContributor(),
        new HrModelContributor(),
        new AiModelContributor()
    ];
}
