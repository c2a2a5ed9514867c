using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Context for the purchase-order editor: Edit (existing draft) or
/// AmendmentOf (purchase order to amend).
/// Prefill: optional suggested values for a new draft.
/// StartFromDocument: start a new draft from a scanned supplier document.
/// Document: the received supplier document handed over to the editor.
/// </summary>
public sealed record PurchaseOrderEditorContext(
    PurchaseOrderDto? Edit = null,
    PurchaseOrderDto? AmendmentOf = null,
    PurchaseOrderPrefill? Prefill = null,
    bool StartFromDocument = false,
    SupplierDocumentHandover? Document = null);

/// <summary>
/// A supplier document with its content, handed over to the purchase-order editor.
/// </summary>
public sealed record SupplierDocumentHandover(
    string FileName,
    byte[] Content,
    string MediaType);
