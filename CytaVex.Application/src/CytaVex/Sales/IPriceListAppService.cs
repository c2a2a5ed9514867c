/*
 * Declares project price lists, resolving a property's price with its source, and per-role
 * discount caps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Crm;

namespace CytaVex.Sales;

public interface IPriceListAppService
{
    Task<List<PriceListDto>> GetForProjectAsync(Guid projectId);
    Task<PriceListDto> SaveAsync(SavePriceListDto input);
    Task ArchiveAsync(Guid id);

    /// <summary>
    /// Le prix du bien, avec la source dont il provient.
    /// </summary>
    Task<PriceResolutionDto> ResolvePriceAsync(PropertyKind kind, Guid propertyId);

    /// <summary>
    /// Returns decimal?, so a null result is possible.
    /// </summary>
    Task<decimal?> GetDiscountCapForCurrentUserAsync();
    Task<List<RoleDiscountCap>> GetDiscountCapsAsync();
    Task SaveDiscountCapAsync(long roleId, decimal maxDiscountPercent);
}
