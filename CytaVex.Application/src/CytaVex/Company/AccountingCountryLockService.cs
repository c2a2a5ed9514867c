using System;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Company;

/// <summary>
/// Le pays d'une société n'est plus modifiable dès qu'une écriture comptable
/// a été enregistrée pour elle.
/// </summary>
public class AccountingCountryLockService : ICompanyCountryLock
{
    private readonly IRepository<JournalEntry, Guid> _entries;

    public AccountingCountryLockService(IRepository<JournalEntry, Guid> entries)
    {
        _entries = entries;
    }

    /// <summary>
    /// Returns a reason code while the country is locked, or null while it may still change.
    /// </summary>
    public async Task<string?> ReasonCountryIsFrozenAsync(Guid companyId)
    {
        // La société visée n'est pas forcément la société courante : les filtres
        // de requête sont ignorés et la société est filtrée explicitement.
        var started = await _entries.GetAll().AsNoTracking().IgnoreQueryFilters()
            .AnyAsync(e => e.CompanyId == companyId);

        return started ? "AccountingHasStarted" : null;
    }
}
