using CytaVex.Domain;
using CytaVex.Authorization;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>
/// Plan comptable.
/// </summary>
public interface IAccountAppService
{
    /// <summary>
    /// The chart returns domain entities directly, not DTOs.
    /// </summary>
    Task<List<Account>> GetChartAsync();

    /// <summary>
    /// Solde de chaque poste du journal.
    /// Plage optionnelle.
    /// </summary>
    Task<Dictionary<Guid, AccountBalanceDto>> GetJournalBalancesAsync(DateTime? from = null, DateTime? to = null);

    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task<Account> CreateAccountAsync(Account account);

    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task UpdateAccountAsync(Account account);

    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task DeleteAccountAsync(Guid id);

    /// <summary>
    /// Ajoute les postes du plan comptable par défaut.
    /// </summary>
    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task SeedDefaultChartAsync();

    /// <summary>
    /// Impute en masse des mouvements à un poste.
    /// </summary>
    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task AssignAccountToTransactionsAsync(Guid accountId, List<Guid> transactionIds);
}
