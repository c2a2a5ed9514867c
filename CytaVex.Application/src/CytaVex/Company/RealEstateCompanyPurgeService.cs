/*
 * Removes a company's suppliers, projects, clients, agendas, cashiers and listings when that
 * company's data is purged. PurgeAsync runs RemoveAllAsync over each repository in turn, awaiting
 * each pass before starting the next. Every pass selects rows by CompanyId alone.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using System.Linq.Expressions;
using CytaVex.Clients;
using CytaVex.Cashiers;
using CytaVex.Projects;
using CytaVex.Suppliers;
using CytaVex.Listings;
using CytaVex.Agenda;

namespace CytaVex.Company;

public class RealEstateCompanyPurgeService : ICompanyDataPurger
{
    private readonly IRepository<Supplier, Guid> _suppliers;

    private readonly IRepository<Client, Guid> _clients;

    private readonly IRepository<Project, Guid> _projects;

    private readonly IRepository<Agenda.Agenda, Guid> _agendas;

    private readonly IRepository<Cashier, Guid> _cashiers;

    private readonly IRepository<Listing, Guid> _listings;

    public RealEstateCompanyPurgeService(
    IRepository<Supplier, Guid> suppliers,
    IRepository<Client, Guid> clients,
    IRepository<Project, Guid> projects,
    IRepository<Agenda.Agenda, Guid> agendas,
    IRepository<Cashier, Guid> cashiers,
    IRepository<Listing, Guid> listings)
    {
        _suppliers = suppliers;
        _clients = clients;
        _projects = projects;
        _agendas = agendas;
        _cashiers = cashiers;
        _listings = listings;
    }

    public async Task PurgeAsync(Guid companyId)
    {
        await RemoveAllAsync(_suppliers, companyId);
        await RemoveAllAsync(_projects, companyId);
        await RemoveAllAsync(_clients, companyId);
        await RemoveAllAsync(_agendas, companyId);
        await RemoveAllAsync(_cashiers, companyId);
        await RemoveAllAsync(_listings, companyId);

    }

    /// <summary>
    /// Works for any company-scoped entity type. IgnoreQueryFilters makes the lookup include rows
    /// that the repository's global filters would otherwise hide, so those rows are removed as
    /// well.
    /// </summary>
    private static async Task RemoveAllAsync<TEntity>(IRepository<TEntity, Guid> repository, Guid companyId)
        where TEntity : class, ICompanyEntity
    {
        // Whole entities are loaded before removal, so memory use grows with the number of the
        // company's rows of one type.
        var entities = await repository.GetAll()
            .IgnoreQueryFilters()
            .Where(e => e.CompanyId == companyId)
            .ToListAsync();
        // RemoveRange is skipped when the company has no rows of this type.
        if (entities.Count > 0)
        {
            repository.RemoveRange(entities);
        }
    }
}
