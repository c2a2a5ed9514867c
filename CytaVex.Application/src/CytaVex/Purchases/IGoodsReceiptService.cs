/*
 * Declares goods receipt against purchase orders: progress and received value per order, and
 * recording a receipt. Only ReceiveAsync carries a permission, the order update one.
 */
using CytaVex.Authorization;
using CytaVex.MultiTenancy;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

public interface IGoodsReceiptService
{
    Task<ReceiptProgressDto> GetProgressAsync(Guid purchaseOrderId);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<GoodsReceiptDto> ReceiveAsync(ReceiveGoodsDto input);

    /// <summary>
    /// Received value (incl. tax) for one order.
    /// </summary>
    Task<decimal> ReceivedValueInclTaxAsync(Guid purchaseOrderId);
}
