using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Domain;

namespace CytaVex.Treasury;

/// <summary>
/// Banks: a treasury account is a bank (512) box, the cash desk hangs its cheques on one,
/// and <c>GetBalancesAsync</c> reads their current balances, with the cash desk's (53) —
/// off the general ledger, nothing stored alongside it.
/// </summary>
public interface ITreasuryService
{
    /// <param name="includeInactive">
    /// Also the accounts merely hidden from the configured lists — what the reconciliation
    /// still counts on.
    /// </param>
    Task<List<BankAccountDto>> GetAccountsAsync(bool includeInactive = false);

    /// <summary>Creates (Id empty) or edits a treasury account.</summary>
    Task<BankAccountDto> SaveAsync(SaveBankAccountDto input);

    /// <summary>
    /// Hides an account from the configured lists — its 512 ledger keeps its balance; the
    /// overview and the reconciliation keep reading it. The last active account cannot be
    /// hidden.
    /// </summary>
    Task DeactivateAsync(Guid id);

    /// <summary>
    /// Restores visibility only; the default flags cleared on deactivation stay cleared.
    /// </summary>
    Task ReactivateAsync(Guid id);

    /// <summary>
    /// Removes an account AND its 512 accounting account. Refused once anything is booked
    /// on it — deactivating is the way out then.
    /// </summary>
    Task DeleteAsync(Guid id);

    /// <summary>Moves money between two treasury accounts (VIR).</summary>
    Task<InternalTransferDto> TransferAsync(CreateTransferDto input);

    /// <summary>Reverses a transfer's journal entry. It stays on its books, marked cancelled.</summary>
    Task CancelTransferAsync(Guid id);

    /// <summary>
    /// Newest first, by date then by number, cancelled transfers included.
    /// </summary>
    Task<List<InternalTransferDto>> GetTransfersAsync();

    /// <summary>The treasury as a whole: every account, its current balance, and the drawer.</summary>
    Task<TreasuryBalancesDto> GetBalancesAsync();
}
