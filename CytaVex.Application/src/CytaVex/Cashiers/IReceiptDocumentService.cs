using CytaVex.Print.Documents;

namespace CytaVex.Cashiers;

/// <summary>Reçu d'une opération de caisse.</summary>
public interface IReceiptDocumentService
{
    /// <summary>
    /// Builds the receipt of a cash operation without opening it.
    /// </summary>
    Task<DocumentResult> BuildAsync(Guid cashierId);
    Task OpenAsync(Guid cashierId);
}
