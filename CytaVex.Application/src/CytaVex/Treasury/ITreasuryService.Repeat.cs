/*
 * Declares bank account management, including deactivation, reactivation and deletion, along with
 * internal transfers and their cancellation, and treasury balances.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Treasury;

public interface ITreasuryService
{
    /// <summary>
    /// includeInactive defaults to false.
    /// </summary>
    Task<List<BankAccountDto>> GetAccountsAsync(bool includeInactive = false);
    Task<BankAccountDto> SaveAsync(SaveBankAccountDto input);

    Task DeactivateAsync(Guid id);

    Task ReactivateAsync(Guid id);

    Task DeleteAsync(Guid id);

    Task<InternalTransferDto> TransferAsync(CreateTransferDto input);
    Task CancelTransferAsync(Guid id);
    Task<List<InternalTransferDto>> GetTransfersAsync();

    Task<TreasuryBalancesDto> GetBalancesAsync();
}
