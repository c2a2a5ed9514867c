/*
 * Lets other modules open purchase screens without referring to their view models.
 * PurchaseOrderUiHost creates the order editor or the off-market justification panel through the
 * application service provider and opens it as sliding content. To open an order's sheet, it hands
 * an EntityRef of the purchase-order type to IEntityUi. PurchaseOrderUiProvider lists that type in
 * EntityTypes, loads the order and slides in its overview. Each open reports true only when the
 * opened content returns a non-null result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Purchases.ViewModels;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases;

/// <summary>
/// What other modules open of the purchases: a prefilled order editor (a site task's supplies),
/// an order's sheet, the justification of an off-market invoice.
/// </summary>
public class PurchaseOrderUiHost(IInvoiceReconciliationAppService reconciliation) : IPurchaseOrderUiHost
{
    public async Task<bool> OpenOrderEditorAsync(PurchaseOrderPrefill prefill)
    {
        // The prefill travels inside a PurchaseOrderEditorContext, which the service provider
        // hands to the editor's constructor.
        var editor = (AddEditPurchaseOrderViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditPurchaseOrderViewModel), new PurchaseOrderEditorContext(Prefill: prefill));
        return await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditPurchaseOrderViewModel>(editor) is not null;
    }

    public async Task<bool> OpenOrderAsync(Guid orderId) =>
        await ApplicationServiceProvider.ResolveService<IEntityUi>()
            .OpenDetailAsync(new EntityRef(PurchaseOrderUiProvider.PurchaseOrder, orderId)) is not null;

    public async Task<bool> OpenOffMarketJustificationAsync(Guid invoiceId)
    {
        // Only invoices currently returned as unattached can be justified. An id not among them
        // returns false without opening anything.
        var invoice = (await reconciliation.GetUnattachedAsync()).FirstOrDefault(i => i.InvoiceId == invoiceId);
        if (invoice is null)
            return false;

        var justify = (JustifyOffMarketViewModel)ApplicationServiceProvider.CreateInstance(typeof(JustifyOffMarketViewModel), invoice);
        return await SlidingContentService.Instance.OpenSlidingContentAsync<JustifyOffMarketViewModel>(justify) is not null;
    }
}

/// <summary>Opens a purchase order's sheet (<see cref="PurchaseOrderOverviewViewModel"/>) from its entity reference.</summary>
public class PurchaseOrderUiProvider(IPurchaseOrderAppService orders) : IEntityUiProvider
{
    public const string PurchaseOrder = "purchase-order";

    public IReadOnlyCollection<string> EntityTypes { get; } = [PurchaseOrder];

    /// <summary>
    /// Every entity type this provider lists maps to the same journal name.
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => "PurchaseOrder";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var order = await orders.GetAsync(entity.Id);
        // No order for the id means nothing opens and null is returned.
        if (order is null)
            return null;

        var sheet = (PurchaseOrderOverviewViewModel)ApplicationServiceProvider.CreateInstance(typeof(PurchaseOrderOverviewViewModel), order);
        return await SlidingContentService.Instance.OpenSlidingContentAsync<PurchaseOrderOverviewViewModel>(sheet);
    }
}
