namespace CytaVex.Cashiers;

/// <summary>Hôte UI pour ouvrir l'encaissement d'une facture.</summary>
public interface ICashierUiHost
{
    /// <summary>
    /// True if the user confirms the receipt, false if cancelled.
    /// </summary>
    Task<bool> OpenInvoiceReceiptAsync(Guid invoiceId);
}
