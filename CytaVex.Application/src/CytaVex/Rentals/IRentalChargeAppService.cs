using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Cashiers;

namespace CytaVex.Rentals;

/// <summary>
/// Rental charges and their yearly settlement per lease.
/// </summary>
public interface IRentalChargeAppService
{
    Task<List<RentalChargeDto>> GetChargesAsync(Guid listingId, DateTime from, DateTime to);
    Task<RentalChargeDto> SaveChargeAsync(RentalChargeDto input);
    Task DeleteChargeAsync(Guid id);

    /// <summary>Calcul du décompte — sans rien écrire en base.</summary>
    Task<ChargeSettlementDto> PreviewAsync(Guid leaseId, DateTime from, DateTime to);

    /// <summary>Calcule et enregistre le décompte du bail.</summary>
    Task<ChargeSettlementDto> SettleAsync(Guid leaseId, DateTime from, DateTime to);

    /// <summary>Les décomptes du bail.</summary>
    Task<List<ChargeSettlementDto>> GetSettlementsAsync(Guid leaseId);

    /// <summary>Régularisation positive encaissée.</summary>
    Task<ChargeSettlementDto> CollectAsync(Guid settlementId, CashierType method = CashierType.Cash);

    /// <summary>
    /// Régularisation positive : rattache le montant sur la prochaine quittance du bail.
    /// </summary>
    Task<ChargeSettlementDto> CreditOnNextRentAsync(Guid settlementId);

    /// <summary>Régularisation négative — rembourser le locataire.</summary>
    Task<ChargeSettlementDto> RefundAsync(Guid settlementId, CashierType method = CashierType.Cash);
}
