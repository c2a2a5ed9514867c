/*
 * Declares sales commission operations: per-seller rates, provisioning a commission for a sale,
 * changing its seller, validating it, marking it paid and handling a cancelled sale. It also
 * covers paged listing and totals by status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Crm;
using CytaVex.Domain;

namespace CytaVex.Sales;

public interface ICommissionAppService
{
    Task<List<CommissionRate>> GetRatesAsync();
    /// <summary>
    /// fixedAmount and propertyKind are nullable, so a rate can be saved with a percentage alone.
    /// </summary>
    Task SaveRateAsync(long sellerUserId, decimal percent, decimal? fixedAmount, PropertyKind? propertyKind);

    Task<CommissionDto> ProvisionForSaleAsync(PropertyKind kind, Guid propertyId, string propertyLabel,
        Guid clientId, string clientName, decimal salePrice, long? sellerUserId = null);

    Task ChangeSellerAsync(Guid commissionId, long sellerUserId, string reason);
    Task ValidateAsync(Guid commissionId);
    Task MarkPaidAsync(Guid commissionId);
    Task<CommissionDto> OnSaleCancelledAsync(PropertyKind kind, Guid propertyId);

    /// <summary>Tous les droits de commission, paginés.</summary>
    Task<PagedResultDto<CommissionDto>> GetPagedAsync(PagedCommissionRequestDto input);

    /// <summary>Totaux, par statut, des droits répondant aux filtres —
    /// tous résultats, pas seulement la page affichée.</summary>
    Task<Dictionary<CommissionStatus, decimal>> GetTotalsByStatusAsync(PagedCommissionRequestDto input);
}
