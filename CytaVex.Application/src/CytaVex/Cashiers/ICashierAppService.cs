/*
 * Contract for cash operations: single, paged, per-period and filtered reads, and create, update,
 * delete and purge, each guarded by its own permission. It also gives balance totals, removes
 * operations tied to a client, supplier or project, and reports supplier spend per carrier and
 * invoice settlements.
 */
using CytaVex.Authorization;
using CytaVex.Carriers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Domain;

namespace CytaVex.Cashiers;

/// <summary>Opérations de caisse.</summary>
public interface ICashierAppService
{
    Task<GetCashierDto> GetAsync(Guid id);

    Task<PagedResultDto<GetCashierDto>> GetAllAsync(PagedInputDto input);

    Task<List<GetCashierDto>> GetCashiersInPeriodAsync(DateTime? from, DateTime? to);

    [RequiresPermission("Permissions.Cashiers.Cashiers.Create")]
    Task<GetCashierDto> CreateAsync(CreateCashierDto input);

    [RequiresPermission("Permissions.Cashiers.Cashiers.Update")]
    Task UpdateAsync(EditCashierDto input);

    [RequiresPermission("Permissions.Cashiers.Cashiers.Delete")]
    Task DeleteAsync(Guid id);

    Task<Guid?> SupplierSettlementDueOfAsync(Guid cashierId);

    /// <summary>
    /// Purging needs the HardDelete permission, which is separate from the Delete permission that
    /// DeleteAsync requires.
    /// </summary>
    [RequiresPermission("Permissions.Cashiers.Cashiers.HardDelete")]
    Task PurgeAsync(Guid id);

    /// <summary>
    /// This overload takes no dates; the overload at the end of the interface limits the balance to
    /// optional start and end dates.
    /// </summary>
    Task<decimal> GetOverAllBalance();

    Task<PagedResultDto<GetCashierDto>> GetCashiersAsync(PagedCashierResultRequestDto input);

    /// <summary>
    /// Returns totals per TransactionType and takes the same filter DTO as GetCashiersAsync.
    /// </summary>
    Task<Dictionary<TransactionType, decimal>> GetTotalsByTypeAsync(PagedCashierResultRequestDto input);

    Task<bool> RemovedClientCashByClientIdAsync(Guid clientId);

    Task<bool> RemovedSupplierCashByClientIdAsync(Guid supplierId);

    Task<bool> RemovedPaymentsByProjectId(Guid projectId);

    Task<IReadOnlyDictionary<Guid, decimal>> GetSupplierSpendAsync(CarrierRef carrier);

    Task<List<InvoiceSettlementDto>> GetInvoiceSettlementsAsync(Guid invoiceId);

    Task<GetCashierDto> GetFullCashierDetails(Guid id);

    Task<decimal> GetOverAllBalance(DateTime? start, DateTime? end);
}
