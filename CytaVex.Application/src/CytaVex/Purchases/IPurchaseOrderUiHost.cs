/*
 * Opens a prefilled order editor, an order, or an invoice's off-market justification.
 */
using System;
using System.Threading.Tasks;

namespace CytaVex.Purchases;

public interface IPurchaseOrderUiHost
{
    Task<bool> OpenOrderEditorAsync(PurchaseOrderPrefill prefill);
    Task<bool> OpenOrderAsync(Guid orderId);
    Task<bool> OpenOffMarketJustificationAsync(Guid invoiceId);
}
