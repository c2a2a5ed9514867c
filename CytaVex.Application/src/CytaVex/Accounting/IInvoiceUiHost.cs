namespace CytaVex.Accounting;

/// <summary>Hôte UI pour ouvrir l'éditeur de facture achat pré-rempli depuis un ordre d'achat.</summary>
public interface IInvoiceUiHost
{
    /// <summary>
    /// Ouvre l'éditeur de facture achat pré-rempli depuis <paramref name="purchaseOrderId"/>, avec le
    /// fournisseur <paramref name="supplierId"/>.
    /// </summary>
    /// <returns><b>true</b> si l'utilisateur valide, <b>false</b> s'il annule.</returns>
    Task<bool> OpenPurchaseInvoiceEditorAsync(Guid purchaseOrderId, Guid supplierId);
}
