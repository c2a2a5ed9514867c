using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Cashiers;

namespace CytaVex.Rentals;

/// <summary>
/// Owner accounts fed by rent collections.
/// </summary>
public interface IOwnerAccountService
{
    /// <summary>Appelé quand une quittance est effectivement encaissée.</summary>
    Task RecordRentCollectionAsync(Guid leaseRentId, decimal amount, DateTime date, Guid? cashierId);

    Task<List<OwnerBalanceDto>> GetBalancesAsync();
    Task<OwnerBalanceDto> GetBalanceAsync(Guid ownerId);

    /// <summary>Reverser au propriétaire.</summary>
    Task<OwnerLedgerLineDto> PayoutAsync(Guid ownerId, decimal amount, CashierType method = CashierType.Cash);

    /// <summary>Reddition de comptes du propriétaire sur une période.</summary>
    Task<OwnerStatementDto> GetStatementAsync(Guid ownerId, DateTime from, DateTime to);
}
