using CytaVex.Print.Documents;

namespace CytaVex.Accounting;

/// <summary>Rendu et ouverture du PDF d'une facture.</summary>
public interface IInvoiceDocumentService
{
    /// <summary>
    /// Renders the invoice PDF and returns the result.
    /// </summary>
    Task<DocumentResult> RenderAsync(Guid invoiceId);

    Task<DocumentResult> OpenAsync(Guid invoiceId);
}
