using CytaVex.Accounting;
using System;

namespace CytaVex.Modules.Accounting.ViewModels
{
    /// <summary>What the invoice editor is opened with, and what it should therefore prefill.</summary>
    public sealed record InvoiceEditorContext(
        InvoiceDto Invoice,
        bool Purchase,
        Guid? SupplierId = null,
        Guid? PurchaseOrderId = null,
        SupplierDocumentHandover? Document = null,
        bool PurchaseImport = false);

    /// <summary>A supplier document handed over to the invoice editor, travelling with
    /// the invoice as an attachment.</summary>
    public sealed record SupplierDocumentHandover(string FileName, byte[] Content, string? MediaType);
}
