/*
 * Declares lease operations: listing and editing leases, and moving them through activation,
 * notice, termination and renewal. It also covers settling the deposit and reading and settling
 * rent receipts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Cashiers;

namespace CytaVex.Rentals;

public interface ILeaseAppService
{
    /// <summary>
    /// Each filter is optional and defaults to null.
    /// </summary>
    Task<List<LeaseDto>> GetAllAsync(LeaseStatus? status = null, Guid? tenantId = null, Guid? listingId = null);
    Task<LeaseDto> GetAsync(Guid id);
    Task<LeaseDto> SaveAsync(SaveLeaseDto input);
    Task DeleteAsync(Guid id);

    Task<LeaseDto> ActivateAsync(Guid id);
    Task<LeaseDto> TerminateAsync(Guid id, DateTime date, string reason);
    /// <summary>
    /// Takes both the date the notice was received and the date it takes effect.
    /// </summary>
    Task<LeaseDto> GiveNoticeAsync(Guid id, DateTime receivedAt, DateTime effectiveAt);
    Task<int> TerminateDueNoticesAsync(DateTime? today = null);
    Task<LeaseDto> SettleDepositAsync(Guid leaseId, DepositOutcome outcome, string note);
    Task<LeaseDto> RenewAsync(Guid id, int durationMonths);

    /// <summary>Les quittances du bail.</summary>
    Task<List<LeaseRentDto>> GetRentsAsync(Guid leaseId);

    /// <summary>Toutes les quittances dues ce mois-là, pour tous les baux.</summary>
    Task<List<MonthRentDto>> GetMonthRentsAsync(int year, int month);

    /// <summary>Règle tout ou partie d'une quittance.</summary>
    Task<LeaseRentDto> SettleRentAsync(Guid rentId, decimal amount, CashierType method = CashierType.Cash, Guid? cashierId = null);
}
