/*
 * Opens the purchase-invoice editor for a purchase order and its supplier, and reports whether the
 * panel produced a result.
 */
using System;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting;

/// <summary>La porte de l'éditeur de facture d'achat.</summary>
public sealed class InvoiceUiHost : IInvoiceUiHost
{
    public async Task<bool> OpenPurchaseInvoiceEditorAsync(Guid purchaseOrderId, Guid supplierId)
    {
        var editor = (AddEditInvoiceViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditInvoiceViewModel), new object[]
        {
            new InvoiceEditorContext(
                Invoice: null, Purchase: true, SupplierId: supplierId, PurchaseOrderId: purchaseOrderId)
        });
        // True when the sliding content returns a non-null result, false when it returns null.
        return await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditInvoiceViewModel>(editor) is not null;
    }
}
