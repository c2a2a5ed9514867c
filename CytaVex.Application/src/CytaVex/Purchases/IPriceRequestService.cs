/*
 * Declares the price request workflow: list, read, save, compare, award, cancel and delete, each
 * guarded by a permission. The list takes an optional status that defaults to null.
 */
using CytaVex.Authorization;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

public interface IPriceRequestService
{
    [RequiresPermission("Permissions.Achats.PriceRequests.View")]
    Task<List<PriceRequestDto>> GetAllAsync(PriceRequestStatus? status = null);

    [RequiresPermission("Permissions.Achats.PriceRequests.View")]
    Task<PriceRequestDto> GetAsync(Guid id);

    [RequiresPermission("Permissions.Achats.PriceRequests.Create")]
    Task<PriceRequestDto> SaveAsync(PriceRequestDto input);

    [RequiresPermission("Permissions.Achats.PriceRequests.View")]
    Task<PriceComparisonDto> GetComparisonAsync(Guid id);

    /// <summary>
    /// Awarding returns a purchase order for the given supplier, so it requires the order creation
    /// permission rather than a price request one.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Create")]
    Task<PurchaseOrderDto> AwardAsync(Guid id, Guid supplierId, string reason);

    [RequiresPermission("Permissions.Achats.PriceRequests.Update")]
    Task CancelAsync(Guid id);

    [RequiresPermission("Permissions.Achats.PriceRequests.Delete")]
    Task DeleteAsync(Guid id);
}
